/*
 * Exercises the Excel import viewer and the toast that follows an import job. The viewer tests
 * point the static ProjectPathManager.WWWROOT_PATH at a fresh temporary folder and write a
 * workbook with MiniExcel into the folder GetExcelFolderPath gives for user 1. They then drive the
 * DxUpload instance directly, because the last segment of its upload URL is the request ID that
 * keys RequestAccessManager.ExcelRequestAccesses. The toast tests swap
 * ComponentsHelper.ExcelImportStatus for a delegate, register a request in
 * StokExcelRequestAccesses and let ToastProvider poll until it shows a warning or a danger toast.
 */
using Bunit;
using Client.Components.General;
using Client.Components.Imports.Excel;
using Client.Components.Models.Objects;
using Client.Components.Utilities;
using DevExpress.Blazor;
using MiniExcelLibs;
using Microsoft.Extensions.DependencyInjection;
using QUAVINEXModels.Models.Api;

namespace Client.Components.Tests;

public class ExcelTests : ExampleContext
{
    [Fact]
    public async Task ExcelImportViewer_posts_to_the_import_url_and_reads_the_users_file()
    {
        // The root is static, so each test sets its own temporary root before any folder path is
        // derived from it.
        ProjectPathManager.WWWROOT_PATH = Directory.CreateTempSubdirectory().FullName;
        var folder = Directory.CreateDirectory(ExcelImportRequestAccessModel.GetExcelFolderPath(1)).FullName;
        // One row of 34 columns, c0 to c33, each holding its own index.
        MiniExcel.SaveAs(Path.Combine(folder, "uretim.xlsx"), new[] { Enumerable.Range(0, 34).ToDictionary(i => "c" + i, i => (object)i) });
        var cut = Render<ExcelImportViewer>(p => p.Add(x => x.ImportName, "stok"));

        await cut.InvokeAsync(() => cut.Instance.Show());
        var upload = cut.FindComponent<DxUpload>().Instance;
        // The request ID is the URL's last path segment and is parsed as a Guid, so a URL ending
        // in anything else fails here.
        var requestId = Guid.Parse(upload.UploadUrl.Split('/').Last());

        Assert.StartsWith("http://localhost/excel/import/stok/", upload.UploadUrl);
        Assert.Equal(new[] { ".xlsx" }, upload.AllowedFileExtensions);
        var access = RequestAccessManager.ExcelRequestAccesses[requestId];
        // The access entry carries user 1 and the example token, matching the folder the workbook
        // was written to.
        Assert.Equal((1, "example-user-token"), (access.UserID, access.UserToken));
        // Uploaded runs on the renderer's dispatcher with the file name; reading the saved
        // workbook must throw nothing.
        await cut.InvokeAsync(() => upload.Uploaded("uretim.xlsx"));
    }

    [Fact]
    public async Task ExcelImportViewer_reads_empty_number_cells_and_a_capitalised_extension()
    {
        ProjectPathManager.WWWROOT_PATH = Directory.CreateTempSubdirectory().FullName;
        var folder = Directory.CreateDirectory(ExcelImportRequestAccessModel.GetExcelFolderPath(1)).FullName;
        var cut = Render<ExcelImportViewer>(p => p.Add(x => x.ImportName, "stok"));
        await cut.InvokeAsync(() => cut.Instance.Show());
        var upload = cut.FindComponent<DxUpload>().Instance;

        // The same workbook is read once under a lowercase name and once under a capitalised one,
        // so the .XLSX extension must be accepted too.
        foreach (var name in new[] { "uretim.xlsx", "URETIM.XLSX" })
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "uretim.xlsx");
            // Column c7 is null, which leaves an empty number cell.
            MiniExcel.SaveAs(file, new[] { Enumerable.Range(0, 34).ToDictionary(i => "c" + i, i => i == 7 ? null : (object)i) });
            // The folder is emptied each round so only the newly moved file is there when Uploaded
            // runs.
            foreach (var old in Directory.GetFiles(folder)) File.Delete(old);
            File.Move(file, Path.Combine(folder, name));
            await cut.InvokeAsync(() => upload.Uploaded(name));
        }
    }

    [Fact]
    public void Each_user_has_an_import_folder_of_their_own()
    {
        ProjectPathManager.WWWROOT_PATH = Directory.CreateTempSubdirectory().FullName;

        // The path must depend on the user ID, and for ID 0 it must still differ from the root
        // itself.
        Assert.NotEqual(ExcelImportRequestAccessModel.GetExcelFolderPath(1), ExcelImportRequestAccessModel.GetExcelFolderPath(2560));
        Assert.NotEqual(ProjectPathManager.WWWROOT_PATH, ExcelImportRequestAccessModel.GetExcelFolderPath(0));
    }

    /// <summary>
    /// Shared toast setup: the status delegate receives the job ID, the request is owned by user 1,
    /// and the in-progress text is asserted right after the toast opens.
    /// </summary>
    async Task<IRenderedComponent<ToastProvider>> ImportToast(Func<string, ExcelImportStatusModel> status)
    {
        Services.GetRequiredService<ComponentsHelper>().ExcelImportStatus = status;
        var requestId = Guid.NewGuid();
        RequestAccessManager.StokExcelRequestAccesses[requestId] = new() { UserID = 1, UserToken = "t", jobId = "iş-1" };
        var cut = Render<ToastProvider>(p => p.Add(x => x.Name, "Toasts"));
        await cut.InvokeAsync(() => cut.Instance.ShowExcelImportToast(requestId));
        Assert.Contains("Excel'den veri çekiliyor...", cut.Find(".toast").TextContent);
        return cut;
    }

    [Fact]
    public async Task Excel_import_toast_polls_the_job_and_lists_the_rows()
    {
        string job = null;
        // Full progress with row 3 failed and row 2 succeeded; the delegate records which job ID
        // it was polled with.
        var cut = await ImportToast(id => { job = id; return new() { percent = 100, errorLines = { [3] = "Stok kodu yok" }, succesLines = { 2 } }; });

        // Polling is asynchronous, so the warning state is awaited for up to eight seconds.
        cut.WaitForAssertion(() => Assert.Contains("Hatalı aktarılan satırlar", cut.Find(".toast.text-bg-warning").TextContent), TimeSpan.FromSeconds(8));
        Assert.Equal("iş-1", job);
        Act(() => cut.FindAll(".toast button").Single(b => b.TextContent == "Detayları Gör").Click());

        // Each popup row is flattened to its trimmed cell texts joined together, and row 2 is
        // expected before row 3.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "2Başarılı", "3Stok kodu yok" },
            cut.FindAll(".dxbl-popup tbody tr").Select(r => string.Concat(r.QuerySelectorAll("td").Select(c => c.TextContent.Trim())))));
    }

    [Fact]
    public async Task Excel_import_toast_closes_when_the_request_is_not_the_users()
    {
        var requestId = Guid.NewGuid();
        // This request belongs to user 2, not the example's user 1, and the second call uses an ID
        // found in no dictionary; neither may leave a toast.
        RequestAccessManager.StokExcelRequestAccesses[requestId] = new() { UserID = 2, UserToken = "t", jobId = "iş-2" };
        var cut = Render<ToastProvider>(p => p.Add(x => x.Name, "Toasts"));

        await cut.InvokeAsync(() => cut.Instance.ShowExcelImportToast(requestId));
        await cut.InvokeAsync(() => cut.Instance.ShowExcelImportToast(Guid.NewGuid()));
        Assert.Empty(cut.FindAll(".toast"));
    }

    [Fact]
    public async Task Excel_import_toast_fails_when_the_status_is_missing()
    {
        // With the status delegate returning null, the toast must end in the danger state and stay
        // the only toast.
        var cut = await ImportToast(_ => null);

        cut.WaitForAssertion(() => Assert.Contains("Excel aktarımı başarısız oldu", cut.Find(".toast.text-bg-danger").TextContent), TimeSpan.FromSeconds(8));
        Assert.Single(cut.FindAll(".toast"));
    }
}
