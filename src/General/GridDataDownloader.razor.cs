/*
 * Exports a DataTable or a list to an XLSX file by briefly rendering a hidden grid over that data
 * and asking the grid to export. A Download call stores the data and export settings, raises the
 * active and pending flags and requests a render. That render builds the grid and captures its
 * reference. The after-render step then exports through that reference, resets every field to its
 * default and renders again, which removes the grid.
 */
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Client.Components.General
{
    public partial class GridDataDownloader : ComponentBase
    {
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] private PermissionManager? permissionManager { get; set; } = default!;
        [Inject] private NavigationManager? Navigation { get; set; } = default!;
        [Inject] private ShortcutManager? ShortcutManager { get; set; } = default!;
        [Inject] private LoadingManager LoadingManager { get; set; } = default!;

        /// <summary>
        /// Gates whether the hidden grid is rendered at all; it is true only from a Download call
        /// until the export has finished.
        /// </summary>
        private bool ComponentActive = false;
        /// <summary>
        /// Pending-export flag read by OnAfterRenderAsync; it is cleared after one export so the
        /// follow-up render does not export a second time.
        /// </summary>
        private bool DownloadData = false;
        private DataTable DataTable { get; set; } = new DataTable();
        private string DownloadType = "XLSX";
        private string DownloadSheet = "";
        private string DownloadFileName = "Rapor.xlsx";
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (ComponentActive)
            {
                __builder.OpenElement(0, "div");
                // The Bootstrap d-none class keeps the grid out of view; the grid is rendered only
                // so it can produce the file.
                __builder.AddAttribute(1, "class", "d-none");
                __builder.OpenComponent<GridView>(2);
                __builder.AddComponentParameter(3, "Data", DataTable);
                __builder.AddAttribute(4, "Columns", (RenderFragment)(__builder2 => {
                    // Adds one grid column per table column, named from the column's string form,
                    // so the sheet gets the table's columns in the table's order.
                    foreach (DataColumn c in DataTable.Columns)
                    {
                        __builder2.OpenComponent<DxGridDataColumn>(5);
                        __builder2.AddComponentParameter(6, "FieldName", c.ToString());
                        __builder2.CloseComponent();

                    }

                }));
                // The grid reference is only assigned here, during render, which is why the export
                // runs in OnAfterRenderAsync rather than inside Download.
                __builder.AddComponentReferenceCapture(7, __value => { Grid = (GridView)__value; });
                __builder.CloseComponent();
                __builder.CloseElement();
            }
        }

        GridView Grid { get; set; }
        public void Download(DataTable data, string type = "XLSX", string SheetName = "", string FileName = "Rapor.xlsx")
        {
            ComponentActive = true;
            DataTable = data;
            DownloadType = type;
            DownloadData = true;
            DownloadFileName = FileName;
            DownloadSheet = SheetName;
            StateHasChanged();
        }

        public void Download<T>(IList<T> data, string type = "XLSX", string SheetName = "", string FileName = "Rapor.xlsx")
        {
            ComponentActive = true;
            var json = JsonConvert.SerializeObject(data);
            // Converts the list to a DataTable by a JSON round trip through Newtonsoft's DataTable
            // conversion, so item properties become columns; a null result falls back to an empty
            // table.
            DataTable = JsonConvert.DeserializeObject(json, typeof(DataTable)) as DataTable ?? new DataTable();
            DownloadType = type;
            DownloadData = true;
            DownloadFileName = FileName;
            DownloadSheet = SheetName;
            StateHasChanged();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (DownloadData)
            {
                // Waits 100 ms after the render, then exports through the captured grid using the
                // stored sheet and file names.
                await Task.Delay(100);

                GridXlExportOptions options = new GridXlExportOptions();
                options.SheetName = DownloadSheet;
                await Grid?.ExportToXlsxAsync(DownloadFileName, options);
                // Everything goes back to its defaults, and StateHasChanged re-renders with
                // ComponentActive false, which drops the grid; the after-render that follows finds
                // DownloadData false and does nothing.
                DataTable = new DataTable();
                DownloadData = false;
                ComponentActive = false;
                DownloadType = "XLSX";
                DownloadSheet = "";
                DownloadFileName = "Rapor.xlsx";
                StateHasChanged();
            }

        }

    }
}
