/*
 * Starts the example web host: it registers components and services, serves node_modules under
 * /lib, stores uploaded Excel files per user, and filters and pages stock rows for the grid.
 */
using Client.Components.Example;
using Client.Components.Example.Components;
using Client.Components.Example.Data;
using Client.Components.Models.Objects;
using Client.Components.Utilities;
using QUAVINEXModels.Models.Api;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddExampleServices();

ComponentConfigManager.SetConfig(builder.Configuration);
ProjectPathManager.WWWROOT_PATH = Path.Combine(builder.Environment.ContentRootPath, "uploads");

var app = builder.Build();
// Set after Build, because the service provider exists only then.
ModernSelectBoxGridColumns.ServiceProvider = app.Services;

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseRequestLocalization("tr-TR"); // the library's masks and texts are Turkish
app.UseAntiforgery();
app.MapStaticAssets();
// ExcelImportViewer's DxUpload posts here; the viewer then reads the first file in the user's folder.
app.MapPost("excel/import/{importName}/{requestId:guid}", async (string importName, Guid requestId, IFormFile file) =>
{
    // An unknown request id gets 401 and nothing is written.
    if (!RequestAccessManager.ExcelRequestAccesses.TryGetValue(requestId, out var access)) return Results.Unauthorized();
    var folder = ExcelImportRequestAccessModel.GetExcelFolderPath(access.UserID);
    Directory.CreateDirectory(folder);
    // Earlier files are deleted so the folder holds only this upload.
    foreach (var old in Directory.GetFiles(folder)) File.Delete(old);
    // Path.GetFileName drops any directory part of the client's file name.
    await using var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
    await file.CopyToAsync(stream);
    return Results.Ok();
}).DisableAntiforgery();

// The grid data URL: the POSTed filters and the skip/take query of GridDevExtremeDataSource.
app.MapPost("api/stok/grid", (List<Filtre> filters, int? skip, int? take, ExampleData data) =>
{
    var rows = data.Filter(filters);
    // A null skip starts at 0 and a null take returns all rows. totalCount counts rows before
    // paging, so 10 rows with skip 5 and take 3 give rows 6 to 8 and totalCount 10.
    return Results.Json(new { data = rows.Skip(skip ?? 0).Take(take ?? rows.Count), totalCount = rows.Count });
});

app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
