using Client.Components.Utilities;
using Client.Components.Example.Components;
using Client.Utilities;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLocalization();
builder.Services.AddScoped<PermissionManager>();
builder.Services.AddScoped<ShortcutManager>();
builder.Services.AddScoped<SelectBoxManager>();
builder.Services.AddScoped<ComponentsHelper>();
builder.Services.AddScoped<GridViewTemplateStateService>();

var app = builder.Build();

app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
