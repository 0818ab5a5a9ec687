/*
 * Renders a button that opens a popup listing the result of each row of an Excel import. The
 * button turns to the danger style when the status has any error lines. Clicking fills DataSource
 * from the status's error and success lines, sorted by row number, and a popup grid shows them.
 * Rows get a success or danger CSS class depending on their message.
 */
using Client.Components.Utilities;
using Client.Services;
using Client.Utilities;
using QUAVINEXModels.Models.Api;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Client.Components
{
    public class ExcelDetayButton : ComponentBase
    {
        #region Parameters

        [Inject] private IStringLocalizer<Resources.Resource> Localizer { get; set; }
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Parameter] public string toastId { get; set; }
        [Parameter] public ExcelImportStatusModel status { get; set; } = new ExcelImportStatusModel();
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Inject] private LoadingManager LoadingManager { get; set; }

        #endregion Parameters

        #region Properties

        protected General.Popup Popup { get; set; }
        protected General.ToastProvider Toast { get; set; }
        /// <summary>
        /// Rebuilt on every click; the popup's body fragment reads it at render time.
        /// </summary>
        protected List<ExcelDetayData> DataSource { get; set; } = new List<ExcelDetayData>();

        #endregion Properties

        #region Methods

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxButton>(0);
            builder.AddComponentParameter(1, "Text", "Detayları Gör");
            // Evaluated on each render, so the style follows whichever status the parent currently
            // passes in.
            builder.AddComponentParameter(2, "RenderStyle", status.errorLines.Any() ? ButtonRenderStyle.Danger : ButtonRenderStyle.Primary);
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ShowPopup));
            builder.CloseComponent();

            builder.OpenComponent<General.Popup>(4);
            builder.AddComponentParameter(5, "MinWidth", "70vw");
            builder.AddComponentParameter(6, "MinHeight", "40vh");
            builder.AddComponentParameter(7, "Disposed", EventCallback.Factory.Create<PopupDisposedEventArgs>(this, Dispose));
            builder.AddComponentParameter(8, "HeaderText", "Excel Aktarım Detayı");
            builder.AddAttribute(9, "Body", (RenderFragment<IPopupElementInfo>)(context => body =>
            {
                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "d-flex p-2");
                body.OpenComponent<General.GridView>(12);
                body.AddComponentParameter(13, "style", "height: 40vh;");
                body.AddComponentParameter(14, "Data", DataSource);
                body.AddComponentParameter(15, "VirtualScrollingEnabled", true);
                body.AddComponentParameter(16, "CustomizeElement", new Action<GridCustomizeElementEventArgs>(Grid_CustomizeElement));
                body.AddAttribute(17, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<DxGridDataColumn>(18);
                    columns.AddComponentParameter(19, "Caption", (string)Localizer["satir"]);
                    // FieldName values must match the ExcelDetayData property names, or the
                    // columns stay empty.
                    columns.AddComponentParameter(20, "FieldName", "satir");
                    columns.CloseComponent();

                    columns.OpenComponent<DxGridDataColumn>(21);
                    columns.AddComponentParameter(22, "Caption", (string)Localizer["hata"]);
                    columns.AddComponentParameter(23, "FieldName", "hata");
                    columns.CloseComponent();
                }));
                body.CloseComponent();
                body.CloseElement();
            }));
            // Popup is only assigned after this renders once, which is why ShowPopup uses the
            // null-conditional call.
            builder.AddComponentReferenceCapture(24, value => Popup = (General.Popup)value);
            builder.CloseComponent();
        }

        protected void ShowPopup()
        {
            Popup?.Show();

            // 1. Hataları listele
            DataSource = status.errorLines.Select(x => new ExcelDetayData { satir = x.Key, hata = x.Value })
                .ToList();

            // 2. Başarılı satırları hataların üstüne ekle
            DataSource.AddRange(status.succesLines.Select(x => new ExcelDetayData { satir = x, hata = "Başarılı" })
                .ToList());

            // 3. Satır numarasına göre sırala
            DataSource = DataSource.OrderBy(l => l.satir).ToList();

            // The grid gets the new list through this re-render, since the body fragment captures
            // DataSource by reference to the property.
            StateHasChanged();
        }
        /// <summary>
        /// The popup's Disposed callback is wired to this method.
        /// </summary>
        protected void Dispose()
        {

        }
        private void Grid_CustomizeElement(GridCustomizeElementEventArgs e)
        {
            if (e.ElementType != GridElementType.DataRow)
                return;

            // Reads the message of the visible row by field name; rows are told apart only by this
            // text.
            var hata = (string)e.Grid.GetRowValue(e.VisibleIndex, "hata");

            // Must match the literal written for success lines in ShowPopup; any other text,
            // including an error message that happens to equal it, decides the row's colour.
            if (hata == "Başarılı")
                GridHelper.ApplyCssClass(e, "success");
            else
                GridHelper.ApplyCssClass(e, "danger");
        }

        #endregion Methods

        /// <summary>
        /// One grid row: row number and its message; errors keep their message, successful rows get
        /// the fixed success text.
        /// </summary>
        protected class ExcelDetayData
        {
            #region Properties

            public int satir { get; set; }
            public string hata { get; set; }

            #endregion Properties
        }
    }
}
