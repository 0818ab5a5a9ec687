/*
 * Shows a popup with a drop zone and a DxUpload control that sends one .xlsx file to an upload URL
 * built for the current user, then reads that user's stored file back from disk. GetUploadUrl
 * registers a new GUID in RequestAccessManager.ExcelRequestAccesses with the user's ID and token,
 * and the URL carries ImportName and that GUID. When DxUpload reports the upload, UploadedFile
 * opens the first file in the user's Excel folder, loads its first sheet through ExcelDataReader
 * and maps its rows in RenderUretimEmri, then calls MemoryManager.ClearMemory. Show works only
 * after the first render has captured the popup.
 */
using Client.Components.General;
using Client.Components.Interface;
using Client.Components.Models.Objects;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using ExcelDataReader;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using IDataReader = System.Data.IDataReader;
using QUAVINEXModels.Models.Api;

namespace Client.Components.Imports.Excel {
    public class ExcelImportViewer : ComponentBase {

        [Inject]
        private ITabLayoutSessionManager sessionManager { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; } = null!;
        [Inject]
        private PermissionManager permissionManager { get; set; } = null!;
        [Inject]
        private NavigationManager Navigation { get; set; } = null!;
        [Inject]
        private ShortcutManager ShortcutManager { get; set; } = null!;
        [Inject]
        private LoadingManager LoadingManager { get; set; } = null!;

        /// <summary>
        /// Route segment placed between the base path and the request id in the upload URL;
        /// defaults to "uretim".
        /// </summary>
        [Parameter]
        public string ImportName { get; set; } = "uretim";
        /// <summary>
        /// Overwritten on every GetUploadUrl call, so it holds the id from the latest render of the
        /// popup body.
        /// </summary>
        private string RequestId { get; set; } = "";

        /// <summary>
        /// Read from configuration on each access; 0 when Custom:FileImport:ExcelMaxSize is missing
        /// or not an integer.
        /// </summary>
        public int MaxUploadSize => ComponentConfigManager.ExcelMaxSize;

        private bool UploadVisible { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree, so it stays null until the first render
        /// completes.
        /// </summary>
        private Popup popup = null!;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// any new frame needs its own unused number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<Popup>(0);
            builder.AddAttribute(1, "Body", (RenderFragment<IPopupElementInfo>)(context => body => {
                body.AddMarkupContent(2, "<div id=\"overviewDemoDropZone\" class=\"card custom-drop-zone bg-light rounded-3 w-100 m-0\"><span class=\"drop-file-icon mb-3\"></span>\r\n            <span>Sürükleyip dosyayı bırakınız.</span><span class=\"m-1\">veya</span>\r\n            <button id=\"overviewDemoSelectButton\" class=\"btn border-primary btn-primary m-1\">Excel Dosyası Seçin</button></div>\r\n        ");
                body.OpenComponent<DxUpload>(3);
                body.AddComponentParameter(4, "Name", "file");
                body.AddComponentParameter(5, "Visible", true);
                // These selectors point DxUpload at the button and div ids written in the markup
                // above, so renaming either id breaks file selection and drag and drop.
                body.AddComponentParameter(6, "ExternalSelectButtonCssSelector", "#overviewDemoSelectButton");
                body.AddComponentParameter(7, "ExternalDropZoneCssSelector", "#overviewDemoDropZone");
                body.AddComponentParameter(8, "ExternalDropZoneDragOverCssClass", "bg-light border-secondary text-dark");
                body.AddComponentParameter(9, "AllowMultiFileUpload", false);
                body.AddComponentParameter(10, "AllowedFileExtensions", new List<string>() { ".xlsx" });
                body.AddComponentParameter(11, "MaxFileSize", MaxUploadSize);
                // Runs inside the body fragment, so each render of the body registers a fresh GUID
                // and changes RequestId.
                body.AddComponentParameter(12, "UploadUrl", GetUploadUrl("excel/import/"));
                body.AddComponentParameter(13, "FileUploaded", EventCallback.Factory.Create<FileUploadEventArgs>(this, UploadedFile));
                body.AddComponentParameter(14, "SelectedFilesChanged", EventCallback.Factory.Create<IEnumerable<UploadFileInfo>>(this, SelectedFilesChanged));
                body.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(15, value => popup = (Popup)value);
            builder.CloseComponent();
        }

        protected async Task SelectedFilesChanged(IEnumerable<UploadFileInfo> files) {
        }


        protected async Task UploadedFile(FileUploadEventArgs e) {
            // Kaydettiğimiz Excel dosyası zaten UTF-8 ile okunuyor.
            // ExcelDataReader, varsayılan olarak code page 0 ile okumaya çalışıyor.
            // .NET, code page 0’ı desteklemediği için hata veriyordu.
            // Çözüm:
            // Sadece bir kere yapılacak işlem :Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            String path = GetFilePath();
            // GetFilePath returns "" when the user has no integer userid claim or the folder is
            // empty, and opening a FileStream on "" throws ArgumentException.
            using (System.IO.FileStream stream = new(path, System.IO.FileMode.Open)) {
                IExcelDataReader? reader = null;
                // The reader is chosen by extension: .xls gets the binary reader and .xlsx the
                // Open XML reader; any other extension leaves reader null, so AsDataSet below
                // throws inside the try and the exception is rethrown after the finally.
                if (path.EndsWith(".xls", StringComparison.OrdinalIgnoreCase)) {
                    reader = ExcelReaderFactory.CreateBinaryReader(stream);
                } else if (path.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)) {
                    reader = ExcelReaderFactory.CreateOpenXmlReader(stream);
                }

                DataSet result = new();

                try {

                    result = reader!.AsDataSet();
                    // AsDataSet with no configuration names columns Column0, Column1 and so on and
                    // keeps the first row as data, which is why the mapping uses those names and
                    // skips row 0; only the first sheet is read.
                    RenderUretimEmri(result.Tables[0]);

                } catch (Exception) {

                    throw;
                } finally {
                    reader?.Dispose();
                }
                // Runs after the reader is disposed; ClearMemory collects only when paged memory
                // is above its limit.
                MemoryManager.ClearMemory();


            }
        }

        /// <summary>
        /// Takes the first file in the folder for the token's userid claim; returns "" when the
        /// claim is absent, not an integer, or the folder has no files.
        /// </summary>
        protected string GetFilePath() {
            String? userid = sessionManager.Token?.Claims.FirstOrDefault(claim => claim.Type == "userid")?.Value;
            if (!String.IsNullOrEmpty(userid) && int.TryParse(userid, out int _userid)) {
                return Directory.GetFiles(ExcelImportRequestAccessModel.GetExcelFolderPath(_userid)).FirstOrDefault() ?? "";
            }
            return "";
        }


        /// <summary>
        /// Reads each data row's cells into an UretimEmriMamulModel and adds one UretimEmriModel
        /// per row to the returned list.
        /// </summary>
        protected List<UretimEmriModel> RenderUretimEmri(DataTable ur_table) {
            List<UretimEmriModel> uretimEmriModels = new();
            static double ToDouble(object cell) => cell is DBNull ? 0 : Convert.ToDouble(cell);

            // Starts at 1 to skip the first row, so a sheet holding only that row gives an empty
            // list.
            for (int i = 1; i < ur_table.Rows.Count; i++) {
                DataRow dataRow = ur_table.Rows[i];

                UretimEmriModel model = new UretimEmriModel();
                UretimEmriDetayModel mlmodel = new UretimEmriDetayModel();
                UretimEmriMamulModel mamulModel = new UretimEmriMamulModel();
                mamulModel.aciklama = "TEST";

                // Indexing by a name such as Column33 throws ArgumentException when the table has
                // fewer than 34 columns; text fields use ToString, so an empty cell gives "".
                mamulModel.miktar = ToDouble(dataRow["Column7"]);
                mamulModel.boyu = ToDouble(dataRow["Column9"]);
                mamulModel.eni = ToDouble(dataRow["Column8"]);
                mamulModel.stok_kod = dataRow["Column5"].ToString();
                mamulModel.stok_adi = dataRow["Column4"].ToString();
                mamulModel.birim_fiyati = ToDouble(dataRow["Column33"]);
                mamulModel.tutar = ToDouble(dataRow["Column32"]);

                uretimEmriModels.Add(model);

            }
            return uretimEmriModels;
        }

        /// <summary>
        /// Example: with ImportName "uretim" and url "excel/import/", the result is the app's base
        /// URI plus "excel/import/uretim/" and the new GUID; returns "" without registering
        /// anything when there is no integer userid claim.
        /// </summary>
        protected string GetUploadUrl(string url) {
            String? userid = sessionManager.Token?.Claims.FirstOrDefault(claim => claim.Type == "userid")?.Value;
            if (!String.IsNullOrEmpty(userid)) {
                if (int.TryParse(userid, out int _userid)) {
                    var requestID = Guid.NewGuid();
                    // Stores the user id and session token under the same GUID that ends the
                    // returned URL.
                    RequestAccessManager.ExcelRequestAccesses[requestID] = new ExcelImportRequestAccessModel() {
                        UserID = _userid,
                        UserToken = sessionManager.UserToken
                    };
                    RequestId = requestID.ToString();
                    return NavigationManager.ToAbsoluteUri(url + ImportName + '/' + RequestId).AbsoluteUri;
                }
            }
            return "";

        }

        /// <summary>
        /// Does nothing until the first render has set popup.
        /// </summary>
        public async Task Show() {
            if (popup is not null)
                await popup.Show();
        }

    }
}
