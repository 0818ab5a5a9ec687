/*
 * Renders a right-side drawer that hosts filter editors and manages named filter presets for one
 * grid on one page. The editors come in through FiltersFragment and share a FilterContextModel
 * cascaded to them. Presets are read and written through ComponentsHelper delegates keyed by
 * PageId and GridId. Choosing a preset first resets every registered editor through its
 * ResetAction, then pushes each saved detail line into the editors with the same name, then raises
 * OnFilterApply. The first render and every deletion put a placeholder with master id -1 at index
 * 0 of FilterList, meaning "no preset". A parent can use GetActiveFilters,
 * GetActiveFiltersWithInfo, RemoveFilter and FocusFilter to read or change the active filters.
 */
using QUAVINEXModels.Models.Api;
using Client.Components.General;
using Client.Components.InputGroups;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Client.Components.FilterComponent
{
    /// <summary>
    /// Blazor component whose markup is built in BuildRenderTree and whose preset logic lives in
    /// the handlers below it. State is held in FilterContext, FilterList, SelectedFilter and
    /// DrawerOpen.
    /// </summary>
    public class FilterComponent : ComponentBase
    {
        /// <summary>
        /// Supplies the GetFilterList, SetFilterList, UpdateFilterList and DeleteFilterList
        /// delegates. Every call goes through ?.Invoke, so an unset delegate gives null, which is
        /// then met by the ?? fallbacks.
        /// </summary>
        [Inject]
        private ComponentsHelper GridHelper { get; set; }
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject]
        private PermissionManager permissionManager { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private ShortcutManager ShortcutManager { get; set; }
        [Inject]
        Client.Services.LoadingManager LoadingManager { get; set; }

        [Parameter]
        public List<string> selectedFilters { get; set; } = new List<string>();

        [Parameter]
        public RenderFragment ChildContent { get; set; }
        /// <summary>
        /// Rendered inside the CascadingValue of FilterContext, so the editors placed here can add
        /// entries to its Filters, SetFilterEvents and RegisterOpenEvent collections.
        /// </summary>
        [Parameter]
        public RenderFragment FiltersFragment { get; set; }

        /// <summary>
        /// Content shown beside the drawer; with DrawerMode.Shrink it is narrowed while the drawer
        /// is open.
        /// </summary>
        [Parameter]
        public RenderFragment TargetContent { get; set; }

        /// <summary>
        /// Raised after a preset or the placeholder is applied in ItemChanged, and when the footer
        /// apply button is clicked.
        /// </summary>
        [Parameter]
        public EventCallback OnFilterApply { get; set; }
        
        /// <summary>
        /// GridId and PageId together pick which stored presets are loaded. Both must be non-null
        /// at first render, or the list starts empty. They are also written into a new preset's
        /// master as grid and sayfaadi.
        /// </summary>
        [Parameter]
        public string GridId { get; set; }
        [Parameter]
        public string PageId { get; set; }
        /// <summary>
        /// Set to true at first render only when some loaded preset has ondeger equal to 1.
        /// </summary>
        public bool DefaultFilter { get; set; } = false;

        /// <summary>
        /// Kept up to date by DxLayoutBreakpoint at DeviceSize.XSmall. When it is true the drawer
        /// panel takes the full width instead of 500px.
        /// </summary>
        bool isXSmallScreen { get; set; } = false;
        /// <summary>
        /// MessageBox and Toast are filled by component reference capture during rendering. They
        /// stay null until the first render has completed.
        /// </summary>
        public MessageBox MessageBox { get; set; }
        public ToastProvider Toast { get; set; }

        /// <summary>
        /// Presets are loaded here, after the first render, rather than during initialization. By
        /// then the editors inside FiltersFragment and the MessageBox have been rendered, so
        /// ItemChanged can reach whatever they registered.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (PageId != null && GridId != null)
                {
                    // A null result, or an unset delegate, falls back to an empty list, so
                    // FilterList is never null after this point.
                    FilterList = GridHelper.GetFilterList?.Invoke(PageId, GridId) ?? new List<FiltreModel>();
                }
                else
                {
                    FilterList = new List<FiltreModel>();
                }
                // Index 0 becomes the "no preset" entry. Selecting it in the combo box makes
                // ItemChanged clear all editors, and the list popup hides it by filtering out id
                // -1.
                FilterList.Insert(0, new FiltreModel
                {
                    master = new FiltreMasModel { id = -1 },
                    detayList = new List<FiltreDetModel>()
                });

                // When several presets have ondeger 1, the first in list order wins. When none has
                // it, SelectedFilter keeps its initial id -1 value.
                if (FilterList.Where(a => a.master.ondeger == 1).Any())
                {
                    DefaultFilter = true;
                    SelectedFilter = FilterList.Where(a => a.master.ondeger == 1).First();
                }
                // Runs with apply = true. OnFilterApply is raised once at startup whether a
                // default preset was found or only the id -1 placeholder is selected.
                await ItemChanged(SelectedFilter);

                // Calls a global JavaScript function once the drawer markup exists in the DOM.
                await JS.InvokeVoidAsync("KTDrawer.createInstances");

            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Builds the breakpoint watcher, the drawer (header, body, footer and target content), the
        /// save popup, the list popup, the message box and the toast. Blazor diffs by the sequence
        /// numbers, so each number must stay fixed to its position and unique within this method.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<DxLayoutBreakpoint>(0);
            __builder.AddComponentParameter(1, "DeviceSize", DeviceSize.XSmall);
            __builder.AddComponentParameter(2, "IsActive", isXSmallScreen);
            __builder.AddComponentParameter(3, "IsActiveChanged", EventCallback.Factory.Create<bool>(this, __value => isXSmallScreen = __value));
            __builder.CloseComponent();
            __builder.AddMarkupContent(4, "\r\n");
            __builder.OpenComponent<DxDrawer>(5);
            __builder.AddComponentParameter(6, "IsOpen", DrawerOpen);
            // When the drawer changes its own open state, DrawerOpened copies the new value into
            // DrawerOpen, so the IsOpen parameter above stays in sync.
            __builder.AddComponentParameter(7, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, DrawerOpened));
            __builder.AddComponentParameter(8, "Mode", DrawerMode.Shrink);
            __builder.AddComponentParameter(9, "Position", DrawerPosition.Right);
            __builder.AddComponentParameter(10, "ApplyBackgroundShading", false);
            __builder.AddComponentParameter(11, "PanelWidth", isXSmallScreen ? "100%" : "500px");
            __builder.AddAttribute(12, "HeaderTemplate", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(13, "div");
                __builder2.AddAttribute(14, "class", "card-title");
                __builder2.OpenElement(15, "div");
                __builder2.AddAttribute(16, "class", "d-flex justify-content-center flex-column me-3");
                __builder2.OpenElement(17, "a");
                __builder2.AddAttribute(18, "class", "fs-4 fw-bold text-gray-900 text-hover-primary me-1 lh-1");
                __builder2.AddContent(19, Localizer["filtrelemeayarlari"].Value);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(20, "\r\n        ");
                __builder2.OpenElement(21, "div");
                __builder2.AddAttribute(22, "class", "card-toolbar");
                __builder2.OpenElement(23, "div");
                __builder2.AddAttribute(24, "class", "btn btn-sm btn-icon btn-active-light-danger");
                __builder2.AddAttribute(25, "title", Localizer["filtreleritemizle"].Value);
                // Resets the editors only. It neither changes SelectedFilter nor raises
                // OnFilterApply, so the grid keeps its data until the user applies.
                __builder2.AddAttribute(26, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {
                    await clearFilters();
                }));
                __builder2.AddMarkupContent(27, "<i class=\"ki-duotone ki-arrows-circle fs-2\"><span class=\"path1\"></span><span class=\"path2\"></span></i>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(28, "\r\n            ");
                __builder2.OpenElement(29, "div");
                __builder2.AddAttribute(30, "class", "btn btn-sm btn-icon btn-active-light-primary");
                // Closes the drawer without applying anything.
                __builder2.AddAttribute(31, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => DrawerOpen = false));
                __builder2.AddMarkupContent(32, "<i class=\"ki-duotone ki-cross fs-2\"><span class=\"path1\"></span><span class=\"path2\"></span></i>");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.AddAttribute(33, "BodyTemplate", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "class", "w-100 h-100");
                __builder2.OpenElement(36, "div");
                __builder2.AddAttribute(37, "class", "d-flex flex-center flex-nowrap flex-row justify-content-around");
                // Lists every entry of FilterList, the id -1 placeholder included, showing
                // master.kod as the text.
                __builder2.OpenComponent<ComboBoxInput<FiltreModel, FiltreModel>>(38);
                __builder2.AddComponentParameter(39, "TextFieldName", "master.kod");
                __builder2.AddComponentParameter(40, "Data", FilterList);
                __builder2.AddComponentParameter(41, "Label", "");
                __builder2.AddComponentParameter(42, "LabelCssClass", "d-none");
                __builder2.AddComponentParameter(43, "DivCssClass", "p-2 w-100");
                __builder2.AddComponentParameter(44, "style", "width:100%;");
                __builder2.AddComponentParameter(45, "CssClass", "h-30px");
                __builder2.AddComponentParameter(46, "Value", SelectedFilter);
                // Picking an entry stores it and applies it at once through ItemChanged with apply
                // = true. Changing the selection therefore refreshes the grid without pressing the
                // apply button.
                __builder2.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<FiltreModel>(this, EventCallback.Factory.CreateInferred<FiltreModel>(
                    this, __value => { SelectedFilter = __value; return ItemChanged(SelectedFilter); }, SelectedFilter)));
                __builder2.AddComponentParameter(48, "ValueExpression", (System.Linq.Expressions.Expression<Func<FiltreModel>>)(() => SelectedFilter));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(49, "\r\n                ");
                __builder2.OpenComponent<Client.Components.General.QuavinexTooltipButton>(50);
                __builder2.AddComponentParameter(51, "RenderStyle", ButtonRenderStyle.Primary);
                __builder2.AddComponentParameter(52, "CssClass", "btn btn-light-success fs-3 ms-3 pt-1 pb-1 p-3");
                __builder2.AddComponentParameter(53, "IconCssClass", "fa fa-save");
                __builder2.AddComponentParameter(54, "TooltipText", Localizer["filtreyikaydet"].Value);
                // The save button does not always open the save popup; ClickOpenPopup decides
                // between saving a new preset and overwriting the selected one.
                __builder2.AddComponentParameter(55, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ClickOpenPopup()));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(56, "\r\n                ");
                __builder2.OpenComponent<Client.Components.General.QuavinexTooltipButton>(57);
                __builder2.AddComponentParameter(58, "RenderStyle", ButtonRenderStyle.Primary);
                __builder2.AddComponentParameter(59, "CssClass", "btn btn-light-primary fs-3 ms-3 pt-1 pb-1 p-3");
                __builder2.AddComponentParameter(60, "IconCssClass", "fa fa-list");
                __builder2.AddComponentParameter(61, "TooltipText", Localizer["filtrelistesi"].Value);
                __builder2.AddComponentParameter(62, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ListPopup?.Show()));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(63, "\r\n            ");
                __builder2.OpenElement(64, "div");
                __builder2.AddAttribute(65, "class", "accordion");
                __builder2.AddAttribute(66, "id", "filter_accordion");
                // Cascades the single FilterContext instance, which this class never reassigns.
                // Every editor therefore registers into the same collections that ItemChanged and
                // the public helpers read.
                __builder2.OpenComponent<CascadingValue<FilterContextModel>>(67);
                __builder2.AddComponentParameter(68, "Value", FilterContext);
                __builder2.AddComponentParameter(69, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(70, FiltersFragment);
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();

            }));
            __builder.AddAttribute(71, "FooterTemplate", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(72, "button");
                // The footer button closes the drawer and raises OnFilterApply with the current
                // editor values, without saving a preset.
                __builder2.AddAttribute(73, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, applyButtonClick));
                __builder2.AddAttribute(74, "class", "btn btn-light-success w-100");
                __builder2.AddContent(75, Localizer["filtreleriuygula"].Value);
                __builder2.CloseElement();
            }));
            __builder.AddAttribute(76, "TargetContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(77, TargetContent);
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(78, "\r\n\r\n");
            // Save popup. Its inputs write into FiltreAdi and FiltreOndeger, which SaveFilterClick
            // reads as the new preset's kod and ondeger.
            __builder.OpenComponent<Client.Components.General.Popup>(79);
            __builder.AddComponentParameter(80, "HeaderText", Localizer["filtreyikaydet"].Value);
            __builder.AddComponentParameter(81, "Body", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((context) => (__builder2) =>
            {
                __builder2.OpenComponent<Client.Components.InputGroups.QUAVINEXInput<string>>(82);
                __builder2.AddComponentParameter(83, "Label", Localizer["filtreadi"].Value);
                __builder2.AddComponentParameter(84, "CssClass", "align-items-center d-flex p-2");
                __builder2.AddComponentParameter(85, "Value", FiltreAdi);
                __builder2.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this, EventCallback.Factory.CreateInferred<string>(
                    this, __value => FiltreAdi = __value, FiltreAdi)));
                __builder2.AddComponentParameter(87, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => FiltreAdi));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(88, "\r\n        ");
                __builder2.OpenComponent<QUAVINEXCheckboxInput>(89);
                __builder2.AddComponentParameter(90, "Label", Localizer["ondeger"].Value);
                // Stored as master.ondeger of a new preset. A value of 1 is what
                // OnAfterRenderAsync treats as the default preset.
                __builder2.AddComponentParameter(91, "CheckboxValueInt", FiltreOndeger);
                __builder2.AddComponentParameter(92, "CheckboxValueIntChanged", EventCallback.Factory.Create<int?>(this, EventCallback.Factory.CreateInferred<int?>(
                    this, __value => FiltreOndeger = __value, FiltreOndeger)));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(93, "FooterTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((context) => (__builder2) =>
            {
                __builder2.OpenComponent<Client.Components.General.QuavinexTooltipButton>(94);
                __builder2.AddComponentParameter(95, "TooltipText", Localizer["filtreyikaydet"].Value);
                __builder2.AddComponentParameter(96, "Text", "Kaydet");
                __builder2.AddComponentParameter(97, "Click", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveFilterClick));
                __builder2.CloseComponent();
            }));
            // KaydetPopup is used by ClickOpenPopup to show this popup and by SaveFilterClick to
            // close it.
            __builder.AddComponentReferenceCapture(98, (__value) =>
            {
                KaydetPopup = (Client.Components.General.Popup)__value;
            });
            __builder.CloseComponent();
            __builder.AddMarkupContent(99, "\r\n\r\n");
            __builder.OpenComponent<Client.Components.General.Popup>(100);
            __builder.AddComponentParameter(101, "HeaderText", Localizer["filtrelistesi"].Value);
            __builder.AddComponentParameter(102, "MinWidth", "70vw");
            __builder.AddAttribute(103, "Body", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((context) => (__builder2) =>
            {
                __builder2.OpenComponent<Client.Components.General.GridView>(104);
                // Rebuilt on every render from the current FilterList, leaving out the id -1
                // placeholder so only stored presets can be deleted.
                __builder2.AddComponentParameter(105, "Data", FilterList.Where(l => (l.master.id != -1)).ToList());
                __builder2.AddComponentParameter(106, "style", "height: 70vh;");
                __builder2.AddComponentParameter(107, "AllowSelectRowByClick", true);
                __builder2.AddComponentParameter(108, "FocusedRowEnabled", true);
                __builder2.AddComponentParameter(109, "ShowFilterRow", true);
                __builder2.AddComponentParameter(110, "ShowRowContextMenu", true);
                __builder2.AddComponentParameter(111, "TextWrapEnabled", false);
                __builder2.AddComponentParameter(112, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, ListPopupGrid_DoubleClick));
                __builder2.AddComponentParameter(113, "Pager", false);
                __builder2.AddComponentParameter(114, "ShowAllRows", true);
                __builder2.AddAttribute(115, "Columns", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<DxGridSelectionColumn>(116);
                    __builder3.AddComponentParameter(117, "Width", "20px");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(118, "\r\n                ");
                    __builder3.OpenComponent<DxGridDataColumn>(119);
                    __builder3.AddComponentParameter(120, "Caption", Localizer["filtreid"].Value);
                    __builder3.AddComponentParameter(121, "FieldName", "master.id");
                    __builder3.AddComponentParameter(122, "Width", "auto");
                    __builder3.AddComponentParameter(123, "MinWidth", 90);
                    __builder3.AddComponentParameter(124, "DisplayFormat", "D");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(125, "\r\n                ");
                    __builder3.OpenComponent<DxGridDataColumn>(126);
                    __builder3.AddComponentParameter(127, "Caption", Localizer["filtrekodu"].Value);
                    __builder3.AddComponentParameter(128, "FieldName", "master.kod");
                    __builder3.AddComponentParameter(129, "Width", "auto");
                    __builder3.AddComponentParameter(130, "MinWidth", 90);
                    __builder3.AddComponentParameter(131, "DisplayFormat", "D");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(132, "\r\n                ");
                    __builder3.OpenComponent<DxGridDataColumn>(133);
                    __builder3.AddComponentParameter(134, "Caption", Localizer["islem"].Value);
                    __builder3.AddComponentParameter(135, "TextAlignment", GridTextAlignment.Center);
                    __builder3.AddComponentParameter(136, "Width", "90");
                    __builder3.AddComponentParameter(137, "MinWidth", 90);
                    __builder3.AddAttribute(138, "CellDisplayTemplate", (RenderFragment<DevExpress.Blazor.GridDataColumnCellDisplayTemplateContext>)((cellcontext) => (__builder4) =>
                    {
                        __builder4.OpenElement(139, "a");
                        // The row's DataItem is cast with as, so an item that is not a FiltreModel
                        // reaches DeleteFilterClick as null, and that method ignores it.
                        __builder4.AddAttribute(140, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                        {
                            await DeleteFilterClick(cellcontext.DataItem as FiltreModel);
                        }));
                        __builder4.AddAttribute(141, "style", "text-decoration: none;");
                        __builder4.AddAttribute(142, "class", "cursor-pointer");
                        __builder4.AddMarkupContent(143, "<i class=\"text-danger fas fa-trash user-select-none fs-1\"></i>");
                        __builder4.CloseElement();
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
            }));
            __builder.AddAttribute(144, "FooterTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((context) => (__builder2) =>
            {
            }));
            __builder.AddComponentReferenceCapture(145, (__value) =>
            {
                ListPopup = (Client.Components.General.Popup)__value;
            });
            __builder.CloseComponent();
            __builder.AddMarkupContent(146, "\r\n\r\n\r\n");
            __builder.OpenComponent<Client.Components.General.MessageBox>(147);
            __builder.AddComponentReferenceCapture(148, (__value) =>
            {
                MessageBox = (Client.Components.General.MessageBox)__value;
            });
            __builder.CloseComponent();
            __builder.AddMarkupContent(149, "\r\n");
            __builder.OpenComponent<Client.Components.General.ToastProvider>(150);
            __builder.AddComponentReferenceCapture(151, (__value) =>
            {
                Toast = (Client.Components.General.ToastProvider)__value;
            });
            __builder.CloseComponent();
        }

        /// <summary>
        /// Only stores the state reported by the drawer, for example when it closes itself.
        /// </summary>
        protected virtual async Task DrawerOpened(bool isOpen)
        {
            DrawerOpen = isOpen;

        }
        /// <summary>
        /// With no stored preset selected (null or id -1), the save popup opens for a new preset.
        /// Otherwise the user is asked whether to save as new. Yes opens the popup; any other
        /// answer overwrites the selected preset's detail lines with the current active filters,
        /// keeping its master with the same id, kod and ondeger.
        /// </summary>
        protected async Task ClickOpenPopup()
        {
            if (SelectedFilter == null || SelectedFilter.master == null || SelectedFilter.master.id == -1)
            {
                KaydetPopup?.Show();
            }
            else
            {
                var result = await MessageBox?.ShowQuestion(Localizer["filtreyenifiltreolarakkaydedilsinmi"].Value, "Soru");
                if (result == DialogResult.Yes)
                {
                    KaydetPopup?.Show();
                }
                else
                {
                    // With true, the raw editor values are returned, so a DateRange_ID filter
                    // keeps its selection key rather than resolved dates, and the saved preset
                    // stays relative to the day it is applied.
                    List<Filtre> filters = GetActiveFilters(true);
                    if (filters.Count == 0)
                    {
                        MessageBox?.ShowError(Localizer["enazbirdegerbelirtiniz"].Value, "Hata");

                        return;
                    }
                    else
                    {
                        List<FiltreDetModel> lines = new();
                        foreach (var item in filters)
                        {
                            lines.Add(new FiltreDetModel
                            {
                                adi = item.FilterName,
                                deger1 = item.FilterValue1,
                                deger2 = item.FilterValue2,
                                filtre_tur = item.FilterType
                            });
                        }
                        FiltreModel model = new()
                        {
                            master = SelectedFilter.master,
                            detayList = lines
                        };
                        GridHelper.UpdateFilterList?.Invoke(model);
                        // The reloaded list does not get the id -1 placeholder back, unlike after
                        // first render or deletion.
                        FilterList = GridHelper.GetFilterList?.Invoke(PageId, GridId) ?? new List<FiltreModel>();

                        // Reselects the overwritten preset by id; if it is not found, an empty
                        // FiltreModel is selected. ItemChanged is not called here, so the editors
                        // keep their current values and OnFilterApply is not raised.
                        SelectedFilter = FilterList.Where(l => l.master.id == model.master.id).FirstOrDefault() ?? new();

                    }

                }
            }

        }

        /// <summary>
        /// Awaits ResetAction(true) on each registered editor in registration order. RemoveFilter
        /// passes false instead, and what the flag changes is up to each editor.
        /// </summary>
        private async Task clearFilters()
        {
            foreach (var item in FilterContext.SetFilterEvents)
            {
                if (item.ResetAction != null)
                {
                    await item.ResetAction?.Invoke(true);
                }
            }

        }
        /// <summary>
        /// Applies a preset. It stores the model as SelectedFilter and resets all editors. It then
        /// stops for null, a null master or id 0, or for id -1 only raises OnFilterApply. Otherwise
        /// it feeds each detail line to the matching editors and then raises OnFilterApply. Passing
        /// apply = false suppresses both raises.
        /// </summary>
        private async Task ItemChanged(FiltreModel model, bool apply = true)
        {
            SelectedFilter = model;

            // The reset happens before any check, so even a null model or an id 0 model leaves
            // every editor cleared, and in that case no OnFilterApply follows.
            await clearFilters();
            if (model == null || model.master == null || model.master.id == 0)
            {
                return;
            }

            if (model.master.id == -1)
            {
                await clearFilters();

                if (apply)
                    if (OnFilterApply.HasDelegate)
                    {
                        await OnFilterApply.InvokeAsync();
                    }
                return;
            }

            // Each detail line yields a third argument for FilterAction. It is -1 for DateRange,
            // the selection key for DateRange_ID, and 0 otherwise. For example, a DateRange_ID
            // line with deger1 "3" gives val 3. Key 3 is looked up in GetDateSelectionDates,
            // deger1 and deger2 become that entry's Item2 and Item3 as yyyy-MM-dd, and
            // FilterAction receives those two strings and 3.
            model.detayList.CloneObject()?.ForEach(l =>
            {
                int val = 0;
                if (l.filtre_tur == (int)Enums.Filter.FilterType.DateRange)
                {
                    val = -1;
                }
                if (l.filtre_tur == (int)Enums.Filter.FilterType.DateRange_ID)
                {
                    // Convert.ToInt32 turns a null deger1 into 0. It runs outside the try below,
                    // so a non-numeric deger1 throws out of ItemChanged.
                    val = Convert.ToInt32(l.deger1);
                    var filter = Constants.GetDateSelectionDates().Where(l2 => l2.Key == val);
                    // When no entry has that key, deger1 and deger2 are passed on unchanged.
                    if (filter.Any())
                        try
                        {
                            var selectedDate = filter.FirstOrDefault().Value;
                            l.deger1 = selectedDate.Item2.ToString("yyyy-MM-dd");
                            l.deger2 = selectedDate.Item3.ToString("yyyy-MM-dd");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                }

                // Every registered event with the same FilterName receives the values. Lines whose
                // adi matches no registered editor are skipped without notice.
                FilterContext.SetFilterEvents.Where(e => e.FilterName == l.adi).ToList()
                .ForEach(e =>
                {
                    e.FilterAction(l.deger1, l.deger2, val);
                });
            });

            if (apply)
                if (OnFilterApply.HasDelegate)
                {
                    await OnFilterApply.InvokeAsync();
                }

        }

        /// <summary>
        /// The drawer is closed before OnFilterApply is raised.
        /// </summary>
        private void applyButtonClick()
        {
            DrawerOpen = false;
            if (OnFilterApply.HasDelegate)
            {
                OnFilterApply.InvokeAsync();
            }
        }
        /// <summary>
        /// Shared state between this component and its editors. Filters holds the values, with the
        /// FilterActive flags read by GetActiveFilters. SetFilterEvents holds the FilterAction and
        /// ResetAction callbacks keyed by FilterName. RegisterOpenEvent holds name and action pairs
        /// used by FocusFilter.
        /// </summary>
        public FilterContextModel FilterContext { get; set; } = new();
        /// <summary>
        /// Holds one entry with a default master until OnAfterRenderAsync replaces the list on
        /// first render.
        /// </summary>
        public List<FiltreModel> FilterList { get; set; } = new List<FiltreModel>() { new FiltreModel { master = new(), detayList = new List<FiltreDetModel>() } };

        /// <summary>
        /// Starts on an id -1 model so the first ItemChanged takes the clear-and-apply path when no
        /// preset is marked as default.
        /// </summary>
        public FiltreModel SelectedFilter { get; set; } = new FiltreModel { master = new FiltreMasModel { id = -1 }, detayList = new List<FiltreDetModel>() };
        public bool DrawerOpen { get; set; } = false;
        protected Client.Components.General.Popup KaydetPopup { get; set; }
        protected Client.Components.General.Popup ListPopup { get; set; }
        /// <summary>
        /// FiltreAdi and FiltreOndeger are not reset after a save, so the popup shows the last
        /// entered values the next time it opens.
        /// </summary>
        public string FiltreAdi { get; set; }
        public int? FiltreOndeger { get; set; }



        /// <summary>
        /// Saves the active filters as a new preset with tur 1. The helper returns the new id. A
        /// non-zero id reloads the list and selects the new preset. Zero leads to an overwrite
        /// question when a preset with the same kod exists. The method ends by closing the popup
        /// and reapplying SelectedFilter.
        /// </summary>
        private async Task SaveFilterClick()
        {
            List<FiltreDetModel> lines = new();
            var filters = GetActiveFilters(true);

            // Refuses to save when no filter is active, and shows the error as a toast rather than
            // in a message box.
            if (filters.Count == 0)
            {
                Toast?.ShowError(Localizer["enazbirdegerbelirtiniz"].Value);

                return;
            }
            foreach (var item in filters)
            {
                lines.Add(new FiltreDetModel
                {
                    adi = item.FilterName,
                    deger1 = item.FilterValue1,
                    deger2 = item.FilterValue2,
                    filtre_tur = item.FilterType
                });
            }
            FiltreModel model = new()
            {
                master = new FiltreMasModel
                {
                    grid = GridId,
                    kod = FiltreAdi,
                    ondeger = FiltreOndeger,
                    sayfaadi = PageId,
                    tur = 1,
                },
                detayList = lines
            };
            var response = GridHelper.SetFilterList?.Invoke(model);
            // Any value other than 0 is treated as the id of the stored preset and used to find it
            // in the reloaded list.
            if (response != 0)
            {
                FilterList = GridHelper.GetFilterList?.Invoke(PageId, GridId) ?? new List<FiltreModel>();
                SelectedFilter = FilterList.Where(l => l.master.id == response).FirstOrDefault() ?? new();

                Toast?.ShowSuccess("Filtre başarıyla kaydedildi.");
            }
            else
            {
                // Zero with an existing preset of the same kod is handled as a name clash. Zero
                // without such a match saves nothing and shows no message, and the method goes on
                // to close the popup.
                if (FilterList.Any(l => l.master.kod == model.master.kod))
                {
                    var result = await MessageBox?.ShowQuestion("Bu isimde filtre zaten mevcut. Üzerine yazılmasını ister misiniz?", "Soru");

                    if (result == DialogResult.Yes)
                    {
                        // Adopts the existing preset's master, so its id, kod and stored ondeger
                        // are kept, and the ondeger chosen in the popup is dropped. Only the
                        // detail lines are replaced.
                        model.master = FilterList.First(l => l.master.kod == model.master.kod).master;
                        GridHelper.UpdateFilterList?.Invoke(model);
                        FilterList = GridHelper.GetFilterList?.Invoke(PageId, GridId) ?? new List<FiltreModel>();
                        SelectedFilter = FilterList.Where(l => l.master.id == model.master.id).FirstOrDefault() ?? new();
                        Toast?.ShowSuccess("Filtre başarıyla kaydedildi.");
                    }
                    else
                    {
                        // Declining the overwrite switches the selection to the existing preset of
                        // that name, so the line at 528 then loads its stored values into the
                        // editors.
                        SelectedFilter = FilterList.Where(l => l.master.kod == model.master.kod).FirstOrDefault() ?? new();
                    }
                }
            }
            // Closing and rerendering before ItemChanged lets the combo box show the new
            // selection. ItemChanged then resets the editors, refills them from the selected
            // preset and raises OnFilterApply.
            KaydetPopup?.Close();
            StateHasChanged();
            await ItemChanged(SelectedFilter);
        }

        /// <summary>
        /// Deletes a stored preset, reports the result in a toast and reloads the list. The id -1
        /// placeholder is then put back and selected.
        /// </summary>
        private async Task DeleteFilterClick(FiltreModel filtre)
        {
            if (filtre != null)
            {
                bool result = GridHelper.DeleteFilterList?.Invoke(filtre) ?? false;
                if (result)
                {
                    Toast?.ShowSuccess(Localizer["islembasariylatamamlandi"].Value);
                }
                else
                {
                    Toast?.ShowError(Localizer["islemtamamlanirkenhataolustu"].Value);

                }
                // The list is reloaded even when deletion failed, so the UI reflects what the
                // store holds.
                FilterList = GridHelper.GetFilterList?.Invoke(PageId, GridId) ?? new List<FiltreModel>();
                FilterList.Insert(0, new FiltreModel
                {
                    master = new FiltreMasModel { id = -1 },
                    detayList = new List<FiltreDetModel>()
                });
                // FirstOrDefault returns the placeholder just inserted, so deleting any preset,
                // even one that is not selected, clears all editors and raises OnFilterApply
                // through ItemChanged.
                SelectedFilter = FilterList.FirstOrDefault() ?? new();

                await ItemChanged(SelectedFilter);
            }
        }
        public bool IsDrawerOpened { get; set; } = false;
        private void ListPopupGrid_DoubleClick(GridRowClickEventArgs e)
        {

        }

        /// <summary>
        /// With withDb true, a new list is returned holding the same active Filtre objects from
        /// FilterContext, with DateRange_ID values still as selection keys; this form is what gets
        /// saved. With false, a CloneObject result is returned instead, in which each DateRange_ID
        /// key is replaced by concrete yyyy-MM-dd start and end dates from GetDateSelectionDates.
        /// </summary>
        public List<Filtre> GetActiveFilters(bool withDb)
        {
            if (withDb)
            {
                return FilterContext.Filters.Where(l => l.FilterActive).ToList();
            }
            else
            {
                var val = FilterContext.Filters.Where(l => l.FilterActive).ToList().CloneObject();
                val.ForEach(l =>
                {
                    if (l.FilterType == (int)Enums.Filter.FilterType.DateRange_ID)
                    {
                        // The conversion sits outside the try, so a non-numeric FilterValue1 on a
                        // DateRange_ID filter throws to the caller. A key with no entry leaves
                        // both values unchanged.
                        var filter = Constants.GetDateSelectionDates().Where(l2 => l2.Key == Convert.ToInt32(l.FilterValue1));
                        if (filter.Any())
                            try
                            {
                                var selectedDate = filter.FirstOrDefault().Value;
                                l.FilterValue1 = selectedDate.Item2.ToString("yyyy-MM-dd");
                                l.FilterValue2 = selectedDate.Item3.ToString("yyyy-MM-dd");
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                    }
                });

                return val;
            }

        }

        /// <summary>
        /// Includes an active filter only when an editor with the same FilterName is registered and
        /// the display value is non-empty. The caption is taken from FilterDisplayName, else the
        /// editor's Caption, else the FilterName.
        /// </summary>
        public List<FilterDisplayInfo> GetActiveFiltersWithInfo()
        {
            var result = new List<FilterDisplayInfo>();

            foreach (var filter in FilterContext.Filters.Where(f => f.FilterActive).ToList())
            {
                var filterEvent = FilterContext.SetFilterEvents.FirstOrDefault(e => e.FilterName == filter.FilterName);
                if (filterEvent != null)
                {
                    var value = GetFilterDisplayValue(filter);
                    if (!string.IsNullOrEmpty(value))
                    {
                        result.Add(new FilterDisplayInfo
                        {
                            FilterName = filter.FilterName,
                            Caption = filter.FilterDisplayName ?? filterEvent.Caption ?? filter.FilterName,
                            DisplayValue = value
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Filtre değeri için insan tarafından okunabilir değeri döndürür
        /// </summary>
        private string GetFilterDisplayValue(Filtre filter)
        {
            // liste için
            if (filter.FilterType == 1)
            {
                // Type 1 values are comma-separated. Each item is trimmed of spaces and single
                // quotes, and empty items are dropped. For example, "'a', 'b', 'c', 'd'" gives 4
                // items, so the count text is returned. One to three items return
                // FilterDisplayValue rather than the items themselves.
                if (!string.IsNullOrEmpty(filter.FilterValue1))
                {
                    var items = filter.FilterValue1.Split(',')
                        .Select(v => v.Trim().Trim('\''))
                        .Where(v => !string.IsNullOrEmpty(v))
                        .ToList();

                    // When no item is left, neither return is taken and control falls through to
                    // the general branch at the end, which then also yields an empty string.
                    if (items.Count > 3)
                        return $"{items.Count} öğe";
                    else if (items.Count > 0)
                        return filter.FilterDisplayValue ?? "";
                }
            }
            // aralık için
            else if (filter.FilterType == (int)Enums.Filter.FilterType.DateRange)
            {
                // Shows "start - end" when both ends are set, otherwise whichever end exists. With
                // both empty, control falls through to the end and returns an empty string.
                string val1 = !string.IsNullOrEmpty(filter.FilterValue1) ? filter.FilterValue1 : "";
                string val2 = !string.IsNullOrEmpty(filter.FilterValue2) ? filter.FilterValue2 : "";

                if (!string.IsNullOrEmpty(val1) && !string.IsNullOrEmpty(val2))
                {
                    return $"{val1} - {val2}";
                }
                else if (!string.IsNullOrEmpty(val1))
                {
                    return val1;
                }
                else if (!string.IsNullOrEmpty(val2))
                {
                    return val2;
                }
            }
            // metin veya sayı için
            else if (filter.FilterType == 3)
            {
                // Type 3 shows a closed range or a one-sided bound. For example, FilterValue1 "10"
                // with FilterValue2 empty gives ">= 10", and only FilterValue2 "20" gives "<= 20".
                string val1 = filter.FilterValue1;
                string val2 = filter.FilterValue2;

                if (!string.IsNullOrEmpty(val1) && !string.IsNullOrEmpty(val2))
                {
                    return $"{val1} - {val2}";
                }
                else if (!string.IsNullOrEmpty(val1))
                {
                    return $">= {val1}";
                }
                else if (!string.IsNullOrEmpty(val2))
                {
                    return $"<= {val2}";
                }

            }
            else if (filter.FilterType == (int)Enums.Filter.FilterType.DateRange_ID)
            {
                // FilterValue1 holds the selection key, and the label shown is Item1 of the
                // matching GetDateSelectionDates entry.
                var val = Constants.GetDateSelectionDates().Where(l => l.Key == Convert.ToInt32(filter.FilterValue1));
                return val.FirstOrDefault().Value.Item1;
            }
            // Fallback: FilterValue1 kullan
            if (!string.IsNullOrEmpty(filter.FilterValue1))
            {
                // Reached by types without a branch of their own, and by the branches above when
                // they returned nothing. For example, "'x','y'" gives "x, y". More than three
                // items give the count text instead.
                var items = filter.FilterValue1.Split(',')
                    .Select(v => v.Trim().Trim('\''))
                    .Where(v => !string.IsNullOrEmpty(v))
                    .ToList();

                if (items.Count > 3)
                    return $"{items.Count} öğe";
                else if (items.Count > 0)
                    return string.Join(", ", items.Take(3));
            }

            return "";
        }
        /// <summary>
        /// Resets one editor with ResetAction(false) and removes every Filters entry with that
        /// name, then rerenders. OnFilterApply is not raised, so the caller decides when to reload
        /// data.
        /// </summary>
        public async Task RemoveFilter(string filterName)
        {
            // Önce filtreyi clear et
            var filterEvent = FilterContext.SetFilterEvents.FirstOrDefault(e => e.FilterName == filterName);
            // A name with no registered editor, or one without a ResetAction, skips the reset but
            // is still removed from Filters.
            if (filterEvent != null && filterEvent.ResetAction != null)
            {
                await filterEvent.ResetAction(false);
            }

            // Sonra aktif filtreler listesinden kaldır
            FilterContext.Filters.RemoveAll(f => f.FilterName == filterName);

            StateHasChanged();
        }

        /// <summary>
        /// Opens the drawer when needed, then runs the open action that the named editor placed in
        /// RegisterOpenEvent.
        /// </summary>
        public async Task FocusFilter(string filterName)
        {
            if (!DrawerOpen)
            {
                DrawerOpen = true;
                // Waits 250 ms after opening so the drawer can render before the editor's open
                // action runs. When the drawer is already open there is no wait.
                await Task.Delay(250);
            }
            var action = FilterContext.RegisterOpenEvent.Where(l => l.Item1 == filterName).FirstOrDefault();
            // The first entry with a matching name is taken, and its action is invoked only when
            // Item2 is set.
            if (action.Item2 != null)
                await action.Item2();
        }

        #region DTO'lar

        /// <summary>
        /// Filtre görüntüleme bilgisi için DTO
        /// </summary>
        public class FilterDisplayInfo
        {
            /// <summary>
            /// Same name as the Filtre and its registered editor, so a caller can pass it back to
            /// RemoveFilter or FocusFilter.
            /// </summary>
            public string FilterName { get; set; }
            public string Caption { get; set; }
            /// <summary>
            /// Text from GetFilterDisplayValue. GetActiveFiltersWithInfo adds only entries where
            /// this is non-empty.
            /// </summary>
            public string DisplayValue { get; set; }
        }
        #endregion DTO'lar
    }
}
