/*
 * Implements a generic lookup component that keeps one record id (or a list of ids in multiple
 * mode) and a display text in sync with a parent form. Text typed into the DxTextBox can resolve a
 * record directly by code, or it can open a DxDropDown with a grid of candidate rows. The grid's
 * rows come either from a local list filtered in memory or from a server-side grid data source.
 * Picking a row, confirming with OK or Enter, or returning from a popup page maps the row's
 * identity value to a TModel. The component then reports it through ValueChanged,
 * DisplayTextChanged and SelectedItemChanged, and notifies the cascaded EditContext. Shared flags
 * (isInternalUpdate, isDropdownActive, _lastSearchText) keep the component's own text writes from
 * starting new searches.
 */
using QUAVINEXModels.Interfaces;
using Client.Components.Grid;
using Client.Components.General.Y_Grid;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Reflection;
using Client.Components.Interface;
using Client.Services;
using Microsoft.AspNetCore.Components.Rendering;

namespace Client.Components.General
{
    /// <summary>
    /// TModel is the record type reported to the parent, TGridDataModel is the row type shown in
    /// the dropdown grid, and TPage is the tab page opened by the add button and by OpenPopupPage.
    /// Rows are mapped to TModel through their identity value, using CustomGetItem or
    /// SelectBoxManager.Get.
    /// </summary>
    public class ModernPageSelectBox_1<TModel, TGridDataModel, TPage>
        : ComponentBase, IAsyncDisposable
        where TModel : class, IBYMApiModel, new()
        where TGridDataModel : class, IBYMApiModel, new()
        where TPage : ComponentBase, ITabLayoutPage
    {
        #region Injected Services
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private TabLayoutManager TabPageManager { get; set; } = default!;
        [Inject] private SelectBoxManager SelectBoxManager { get; set; } = default!;
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] private PermissionManager permissionManager { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ShortcutManager ShortcutManager { get; set; } = default!;
        [Inject] private LoadingManager LoadingManager { get; set; } = default!;
        /// <summary>
        /// Decides which callback OpenPopupPage registers in single mode, and whether
        /// PopupItemSelectedList expects a List&lt;TModel&gt; or a List&lt;TGridDataModel&gt; back
        /// from the page.
        /// </summary>
        [Parameter] public bool PopupModelIsTModel { get; set; } = true;  // Seçim yapıldığında TModel tipinde bir değer dönüyor
        #endregion

        #region Component State Management

        /// <summary>
        /// Replaced in OnInitialized. Selection mode and the selection column are fixed there from
        /// IsMultipleSelect, so later changes to IsMultipleSelect do not reach the grid.
        /// </summary>
        private GridConfig GridConfig { get; set; } = new GridConfig();

        #region Component State
        private DxDropDown dropdown = default!;
        public DxTextBox textBox = default!;
        public YGrid<TGridDataModel> grid = default!;
        /// <summary>
        /// Passed to the grid's LoadData parameter. Opening the dropdown or reloading it sets this
        /// to true, and the dropdown's Closed event sets it back to false.
        /// </summary>
        public bool IsLoadGridData = false;
        /// <summary>
        /// Unique per instance so the dropdown's PositionTarget selector "#id" finds this text box
        /// even when several select boxes are on one page.
        /// </summary>
        private string textBoxId = $"selectbox_{Guid.NewGuid():N}";
        /// <summary>
        /// Bound to the loading panel's Visible parameter. It starts true, and LoadGridData sets it
        /// to false once the local list is ready.
        /// </summary>
        public bool gridLoading = true;
        /// <summary>
        /// Local rows for the grid, used only when DevExtremeDataSource is null. OnOkClicked and
        /// OnCancelClicked empty it, so every opening loads it again.
        /// </summary>
        private List<TGridDataModel> DataSource = [];
        #endregion

        #region Values and Selection State
        /// <summary>
        /// The single selected record. OnParametersSetAsync compares its identity value with Value
        /// to decide whether a new lookup is needed.
        /// </summary>
        private TModel? selectedItem;
        private List<TModel> selectedItems = [];
        private string displayText = string.Empty;
        [Parameter] public List<int> SelectedValues { get; set; } = []; // Çoklu seçim için
        /// <summary>
        /// Set while the component writes its own text or value. While it is set, the DisplayText
        /// setter and OnDisplayTextChangedAsync do not start a search or a code lookup.
        /// </summary>
        private bool isInternalUpdate;
        /// <summary>
        /// True from OnDropdownButtonClick or the Shown event until the Closed event. It decides
        /// whether Enter confirms the grid choice or resolves the typed text, and whether arrow
        /// keys move in the grid.
        /// </summary>
        private bool isDropdownActive;
        private string _kod;
        /// <summary>
        /// Each keystroke cancels the previous token and creates a new one, so only the last text
        /// typed within 600 ms reaches the search.
        /// </summary>
        private CancellationTokenSource? debounceTokenSource;
        /// <summary>
        /// The text of the last search or selection. A debounced text equal to it is not searched
        /// again, and DisposeAsync uses it to see whether typed text was never resolved.
        /// </summary>
        private string? _lastSearchText;
        #endregion

        #region Form Integration
        /// <summary>
        /// Set only when both For and a cascaded EditContext exist. Every validation and
        /// field-change step checks it first.
        /// </summary>
        private FieldIdentifier? fieldIdentifier;
        #endregion

        #region Value Tracking
        /// <summary>
        /// Value as it was at the end of the previous OnParametersSetAsync, used to notice a change
        /// to null.
        /// </summary>
        private int? _previousValue;
        #endregion

        #endregion

        #region Public Methods
        /// <summary>
        /// Opens TPage as a data-picking page from the active tab. Before that it registers the
        /// callback that will receive the page's result and closes the dropdown. It does nothing
        /// when the component is read-only or when the tab layout has no active page.
        /// </summary>
        public virtual async Task OpenPopupPage()
        {
            if (IsReadOnly)
                return;

            // Multiple mode always takes a list. Single mode takes either a TModel directly or a
            // grid row that is later mapped to a TModel through its identity value.
            if (IsMultipleSelect)
                PageFunctions.Add(PopupItemSelectedList);
            else if (PopupModelIsTModel)
                PageFunctions.Add(PopupItemSelected);
            else
                PageFunctions.Add(PopupItemSelectedGridData);

            TabPageLayout? layout = TabPageManager.GetTabLayout();
            if (layout != null)
            {
                var CurrentPage = layout.GetActivePage();
                if (CurrentPage == null) return;

                if (IsMultipleSelect)
                {
                    if (PageParameters == null)
                    {
                        // Hands the current selection to the page under the "MultipleValues" key,
                        // so the page can show what is already chosen.
                        PageParameters = [("MultipleValues", selectedItems)];
                    }
                    else
                    {
                        // Removes any earlier "MultipleValues" entry before appending a new one,
                        // so repeated openings keep exactly one such entry; for example
                        // [("A",1),("MultipleValues",old)] becomes
                        // [("A",1),("MultipleValues",current)].
                        PageParameters = PageParameters.Where(l => l.Item1 != "MultipleValues").ToArray();
                        PageParameters = PageParameters.Append(("MultipleValues", selectedItems)).ToArray();
                    }
                }

                // The dropdown is closed before the page opens, so it is not left open over the
                // page; a waiting OpenAsync then completes with the page's pick.
                openClosed = null;
                await dropdown?.CloseAsync();

                // PageParameters null degilse parametreli ac yaz
                if (PageParameters != null)
                    await layout.OpenPage<TPage>(CurrentPage, popup: true, PageParameters);
                else
                    await layout.OpenPage<TPage>(CurrentPage, popup: true);
            }
        }
        /// <summary>
        /// Receives the list a popup page returns in multiple mode. It replaces selectedItems with
        /// that list and then runs OnOkClicked, which reports the ids and items and closes the
        /// dropdown. It is ignored in single mode.
        /// </summary>
        public async Task PopupItemSelectedList(object data)
        {
            if (IsMultipleSelect)
            {
                // Cleared first, so a result of an unexpected type leaves an empty selection that
                // OnOkClicked then reports as zero ids.
                selectedItems.Clear();

                if (PopupModelIsTModel)
                {
                    // TModel tipinde dönüyorsa
                    if (data is List<TModel> selectedModels)
                    {
                        selectedItems = selectedModels;
                    }
                }
                else
                {
                    // TGridDataModel tipinde dönüyorsa
                    if (data is List<TGridDataModel> gridModels)
                    {
                        // Rows without an identity value, or whose id maps to no TModel, are
                        // skipped; for example rows with ids 4, null and 9, where 9 is not found,
                        // give a selection holding only record 4.
                        List<TModel> filteredItems = new List<TModel>();
                        foreach (var gridModel in gridModels)
                        {
                            int? id = SelectBoxHelper.GetIdentityColumnValue(gridModel);
                            if (id != null)
                            {
                                TModel? item = CustomGetItem?.Invoke(id.Value) ?? SelectBoxManager.Get<TModel>(id.Value);
                                if (item != null)
                                    filteredItems.Add(item);
                            }
                        }
                        selectedItems = filteredItems;
                    }
                }
                // Reuses the OK path so popup results and grid confirmations report through the
                // same callbacks.
                await OnOkClicked();
            }
        }
        /// <summary>
        /// Single-mode popup result of type TModel. Anything else is ignored, and a Selecting
        /// handler can veto the choice by setting Cancel.
        /// </summary>
        public async Task PopupItemSelected<TData>(TData data)
        {
            if (data is TModel tempSelected)
            {
                var args = new SelectBoxSelectingEventArgs<TModel>(tempSelected);
                await Selecting.InvokeAsync(args);

                if (!args.Cancel)
                {
                    await SetSelectedItemAsync(tempSelected, true);
                }
            }
        }
        /// <summary>
        /// Single-mode popup result given as a grid row. The row is mapped to TModel by its
        /// identity value. If no id or no record is found, the Selecting handler receives a null
        /// item and, unless it cancels, the selection is cleared.
        /// </summary>
        public async Task PopupItemSelectedGridData<TData>(TData data)
        {
            if (data is not null)
            {
                TModel? item = null;

                int? id = SelectBoxHelper.GetIdentityColumnValue(data);
                if (id != null)
                {

                    TModel? foundItem = CustomGetItem?.Invoke(id.Value) ?? SelectBoxManager.Get<TModel>(id.Value);
                    if (foundItem != null)
                        item = foundItem;
                }

                // Raised even when item is null, so handlers must allow a null model.
                var args = new SelectBoxSelectingEventArgs<TModel>(item);
                await Selecting.InvokeAsync(args);

                if (!args.Cancel)
                {
                    // A row that cannot be mapped empties the field rather than keeping the
                    // previous record.
                    if (item == null)
                    {
                        await ClearSelectionAsync(true);
                    }
                    else
                    {
                        await SetSelectedItemAsync(item, true);
                    }
                }
            }
        }
        #endregion

        #region Component Implementation
        /// <summary>
        /// Builds the markup in code: a DxDropDown (header, a grid inside a loading panel, and
        /// footer buttons) anchored to a DxTextBox with a dropdown button. In TextOnly mode it
        /// renders only a span with the display text. Sequence numbers are fixed per call site so
        /// Blazor can diff the tree between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // TextOnly true ise SelectBox kullanma
            if (!TextOnly)
            {
                // The dropdown is rendered before the text box but attaches to it only through
                // PositionTarget, so its place in the tree does not affect where it appears.
                builder.OpenComponent<DxDropDown>(0);
                builder.AddComponentParameter(1, "BodyCssClass", "quavinex-selectbox-dropdown");
                builder.AddComponentParameter(2, "FooterCssClass", "quavinex-selectbox-footer");
                builder.AddComponentParameter(3, "FooterVisible", true);
                // These two callbacks keep isDropdownActive in step with the popup's real state,
                // including closings the component did not start.
                builder.AddComponentParameter(4, "Shown", EventCallback.Factory.Create<DropDownShownEventArgs>(this, () => { isDropdownActive = true; }));
                // Turning IsLoadGridData off on close stops the grid from loading while hidden.
                builder.AddComponentParameter(5, "Closed", EventCallback.Factory.Create<DropDownClosedEventArgs>(this, () => { isDropdownActive = false; IsLoadGridData = false; openClosed?.Invoke(); }));
                // Strict close mode with target clicks ignored keeps the dropdown open while the
                // user clicks into the text box to refine the search.
                builder.AddComponentParameter(6, "PreventCloseOnPositionTargetClick", true);
                builder.AddComponentParameter(7, "CloseMode", DropDownCloseMode.Strict);
                // Eager loading creates the grid content before the first opening, so the grid
                // reference is available to ReloadGridAsync and the keyboard navigation.
                builder.AddComponentParameter(8, "ContentLoadMode", PopupContentLoadMode.Eager);
                builder.AddComponentParameter(9, "PositionMode", DropDownPositionMode.Popup);
                // Anchors the popup to the text box through its generated id.
                builder.AddComponentParameter(10, "PositionTarget", "#" + textBoxId);
                builder.AddComponentParameter(11, "Width", DropdownWidth);
                builder.AddComponentParameter(12, "MaxWidth", DropdownMaxWidth);
                builder.AddComponentParameter(13, "MinWidth", DropdownMinWidth);
                builder.AddAttribute(14, "HeaderTemplate", (RenderFragment<IPopupElementInfo>)(context => headerBuilder =>
                {
                    headerBuilder.OpenElement(15, "div");
                    headerBuilder.AddAttribute(16, "class", "quavinex-selectbox-header");
                    headerBuilder.OpenElement(17, "h5");
                    headerBuilder.AddAttribute(18, "class", "mb-0");
                    headerBuilder.AddContent(19, HeaderText);
                    headerBuilder.CloseElement();
                    headerBuilder.CloseElement();
                }));
                builder.AddAttribute(20, "BodyTemplate", (RenderFragment<IPopupElementInfo>)(context => bodyBuilder =>
                {
                    bodyBuilder.OpenComponent<DxLoadingPanel>(21);
                    bodyBuilder.AddComponentParameter(22, "IsContentBlocked", true);
                    bodyBuilder.AddComponentParameter(23, "ApplyBackgroundShading", true);
                    bodyBuilder.AddComponentParameter(24, "Text", "Veriler yükleniyor...");
                    bodyBuilder.AddComponentParameter(25, "Visible", gridLoading);
                    bodyBuilder.AddComponentParameter(26, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { gridLoading = value; }));
                    bodyBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(gridBuilder =>
                    {
                        gridBuilder.OpenComponent<YGrid<TGridDataModel>>(28);
                        gridBuilder.AddComponentParameter(29, "Config", GridConfig);
                        gridBuilder.AddComponentParameter(30, "Columns", GridColumns);
                        // Only one source reaches the grid: the local list when there is no
                        // server-side source, otherwise null plus DevExtremeDataSource.
                        gridBuilder.AddComponentParameter(31, "DataSource", DevExtremeDataSource == null ? DataSource : null);
                        gridBuilder.AddComponentParameter(32, "DevExtremeDataSource", DevExtremeDataSource);
                        // The grid loads data only while this flag is true, which ReloadGridAsync
                        // and OnDropdownButtonClick set before reloading.
                        gridBuilder.AddComponentParameter(33, "LoadData", IsLoadGridData);
                        gridBuilder.AddComponentParameter(34, "style", $"height: {GridHeight}; max-height: {GridMaxHeight}; min-height: {GridMinHeight};");
                        // In multiple mode selection changes rebuild selectedItems. In single mode
                        // the grid's SelectedDataItem is read later by OnOkClicked.
                        gridBuilder.AddComponentParameter(35, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnGridSelectionChanged));
                        gridBuilder.AddComponentParameter(36, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClick));
                        // The captured reference is what NavigateGrid, ReloadGridAsync and
                        // OnOkClicked use through grid.GridRef.
                        gridBuilder.AddComponentReferenceCapture(37, value => grid = (YGrid<TGridDataModel>)value);
                        gridBuilder.CloseComponent();
                    }));
                    bodyBuilder.CloseComponent();
                }));
                builder.AddAttribute(38, "FooterTemplate", (RenderFragment<IPopupElementInfo>)(context => footerBuilder =>
                {
                    footerBuilder.OpenElement(39, "div");
                    footerBuilder.AddAttribute(40, "class", "d-flex justify-content-between py-2 mx-2");

                    footerBuilder.OpenComponent<QuavinexTooltipButton>(41);
                    footerBuilder.AddComponentParameter(42, "Text", Localizer["ekle"].Value);
                    footerBuilder.AddComponentParameter(43, "RenderStyle", ButtonRenderStyle.Primary);
                    footerBuilder.AddComponentParameter(44, "SizeMode", SizeMode.Medium);
                    // The add button leads to OpenPopupPage, so a missing record can be created on
                    // the full page.
                    footerBuilder.AddComponentParameter(45, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPopupPage));
                    footerBuilder.CloseComponent();

                    footerBuilder.OpenElement(46, "div");
                    footerBuilder.AddAttribute(47, "class", "d-flex gap-2");

                    footerBuilder.OpenComponent<QuavinexTooltipButton>(48);
                    footerBuilder.AddComponentParameter(49, "Text", Localizer["tamam"].Value);
                    footerBuilder.AddComponentParameter(50, "RenderStyle", ButtonRenderStyle.Primary);
                    footerBuilder.AddComponentParameter(51, "SizeMode", SizeMode.Medium);
                    footerBuilder.AddComponentParameter(52, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnOkClicked));
                    footerBuilder.CloseComponent();

                    footerBuilder.OpenComponent<QuavinexTooltipButton>(53);
                    footerBuilder.AddComponentParameter(54, "Text", Localizer["iptal"].Value);
                    footerBuilder.AddComponentParameter(55, "RenderStyle", ButtonRenderStyle.Secondary);
                    footerBuilder.AddComponentParameter(56, "SizeMode", SizeMode.Medium);
                    footerBuilder.AddComponentParameter(57, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
                    footerBuilder.CloseComponent();

                    footerBuilder.CloseElement();
                    footerBuilder.CloseElement();
                }));
                // The dropdown reference is used by OnDropdownButtonClick, OnOkClicked and
                // OnCancelClicked to show and close the popup.
                builder.AddComponentReferenceCapture(58, value => dropdown = (DxDropDown)value);
                builder.CloseComponent();

                builder.OpenComponent<DxTextBox>(59);
                // Matches the id used in PositionTarget.
                builder.AddComponentParameter(60, "Id", textBoxId);
                // OnInput mode raises TextChanged on every keystroke, which feeds the DisplayText
                // setter and its debounce.
                builder.AddComponentParameter(61, "BindValueMode", BindValueMode.OnInput);
                builder.AddComponentParameter(62, "ShowValidationIcon", false);
                builder.AddComponentParameter(63, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Never);
                builder.AddComponentParameter(64, "CssClass", CssClass);
                builder.AddComponentParameter(65, "NullText", NullText);
                builder.AddMultipleAttributes(66, AdditionalAttributes);
                builder.AddComponentParameter(67, "ReadOnly", IsReadOnly);
                // Handles Enter, arrow keys and Escape, which drive the grid while focus stays in
                // the text box.
                builder.AddComponentParameter(68, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
                builder.AddComponentParameter(69, "Text", DisplayText);
                // Writing through the DisplayText property, not the field, is what starts the
                // debounced search.
                builder.AddComponentParameter(70, "TextChanged", EventCallback.Factory.Create<string>(this, value => { DisplayText = value; }));
                builder.AddComponentParameter(71, "TextExpression", (Expression<Func<string>>)(() => DisplayText));
                builder.AddAttribute(72, "Buttons", (RenderFragment)(buttonsBuilder =>
                {
                    buttonsBuilder.OpenComponent<DxEditorButton>(73);
                    buttonsBuilder.AddComponentParameter(74, "IconCssClass", "fas fa-angle-down fs-5 text-muted");
                    buttonsBuilder.AddComponentParameter(75, "Tooltip", "Listeden Seç");
                    buttonsBuilder.AddComponentParameter(76, "CssClass", "border-0");
                    // Opens the dropdown and loads the grid at once, unlike the debounced path,
                    // which opens without loading and reloads afterwards.
                    buttonsBuilder.AddComponentParameter(77, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDropdownButtonClick(true)));
                    buttonsBuilder.CloseComponent();
                }));
                builder.AddComponentReferenceCapture(78, value => textBox = (DxTextBox)value);
                builder.CloseComponent();
                return;
            }

            // TextOnly mode has no editor, dropdown or grid, so OnDropdownButtonClick returns
            // early for it.
            builder.OpenElement(79, "span");
            builder.AddContent(80, DisplayText);
            builder.CloseElement();
        }
        #endregion

        #region Parameters
        #region Value Binding
        [Parameter]
        public int? Value { get; set; }
        [Parameter]
        public EventCallback<int?> ValueChanged { get; set; }
        /// <summary>
        /// Takes a code from the parent and resolves it to a record. It acts only when TModel has
        /// an input identity column according to SelectBoxHelper; otherwise the value is ignored
        /// and the getter keeps returning the old code.
        /// </summary>
        [Parameter]
        public string? Kod
        {
            get => _kod;
            set
            {
                var inputColumn = SelectBoxHelper.GetInputIdentityColumn(typeof(TModel));
                if (inputColumn != null)
                {
                    // The same code twice does not repeat the lookup, which matters because Blazor
                    // sets parameters again on every parent render.
                    if (_kod == value) return;
                    _kod = value!;

                    // The lookup is started but not awaited, so the setter returns before the
                    // record is resolved.
                    OnDisplayTextChangedAsync(value!);
                }
            }
        }
        [Parameter]
        public EventCallback<string?> KodChanged { get; set; }
        /// <summary>
        /// Text shown in the box. Writes from the text box or the parent start a debounced search
        /// unless the component itself is writing.
        /// </summary>
        [Parameter]
        public string DisplayText
        {
            get => displayText;
            set
            {
                if (displayText != value)
                {
                    displayText = value ?? string.Empty;

                    // Own writes during selection set isInternalUpdate, so choosing a record does
                    // not immediately search for its own text.
                    if (!isInternalUpdate)
                    {
                        DebounceDisplayTextChangedAsync(displayText);
                    }
                }
            }
        }
        /// <summary>
        /// Waits 600 ms after the last keystroke and then decides what the text means. Empty text
        /// clears an existing value. Text shorter than 3 characters is ignored while the dropdown
        /// is closed. Text equal to _lastSearchText is skipped. Anything else opens the dropdown if
        /// needed and reloads the grid. For example, typing "ab" with the dropdown closed does
        /// nothing, and typing "abc" opens it and searches.
        /// </summary>
        private async Task DebounceDisplayTextChangedAsync(string value)
        {
            // Cancelling the earlier token makes its Task.Delay throw TaskCanceledException, which
            // the catch below swallows, so superseded keystrokes end silently.
            debounceTokenSource?.Cancel();
            debounceTokenSource = new CancellationTokenSource();
            var token = debounceTokenSource.Token;

            try
            {
                // The token is checked again after the delay in case cancellation arrived just as
                // the delay completed.
                await Task.Delay(600, token);

                if (token.IsCancellationRequested)
                    return;

                // Clearing does not return early. With the dropdown open, an empty text still goes
                // on to reload the grid with all rows.
                if (string.IsNullOrEmpty(value))
                {
                    if (Value.HasValue)
                        await ClearSelectionAsync(true);
                }

                // While the dropdown is open every change searches, even one or two characters,
                // since the user is already browsing the list.
                if (!isDropdownActive && value.Length < 3)
                    return;

                if (_lastSearchText == value)
                    return;

                _lastSearchText = value;

                // loadData is false here because ReloadGridAsync runs right after, avoiding a
                // double load.
                if (!isDropdownActive)
                    await OnDropdownButtonClick(false);

                await ReloadGridAsync();
            }
            catch (TaskCanceledException)
            {
            }
        }
        /// <summary>
        /// With a server-side source and a live grid, it raises the loading flags, renders so the
        /// grid receives LoadData true, and asks the grid to reload. Otherwise it refilters the
        /// local list through LoadGridData.
        /// </summary>
        private async Task ReloadGridAsync()
        {
            if (DevExtremeDataSource != null && grid?.GridRef != null)
            {
                gridLoading = true;
                IsLoadGridData = true;
                // The render must happen before Reload so the grid has already received
                // IsLoadGridData as true.
                RefreshState();
                grid.GridRef.Reload();
            }
            else
            {
                await LoadGridData();
            }
        }
        [Parameter]
        public EventCallback<string?> DisplayTextChanged { get; set; }
        [Parameter]
        public bool IsMultipleSelect { get; set; } = false;
        [Parameter]
        public EventCallback<List<int>> SelectedValuesChanged { get; set; }
        [Parameter]
        public EventCallback<TModel?> SelectedItemChanged { get; set; }
        [Parameter]
        public EventCallback<List<TModel>> SelectedItemsChanged { get; set; }
        [Parameter]
        public EventCallback<SelectBoxSelectingEventArgs<TModel>> Selecting { get; set; }
        #endregion

        #region Data Source
        [Parameter]
        public List<GridColumnConfig>? GridColumns { get; set; }
        /// <summary>
        /// Replaces SelectBoxManager.GetList as the source of rows for the local path. It is called
        /// on every load and is unused when DevExtremeDataSource is set.
        /// </summary>
        [Parameter]
        public Func<List<TGridDataModel>>? CustomDataSource { get; set; }
        /// <summary>
        /// Replaces SelectBoxManager.Get for every id-to-record mapping: popup results, grid
        /// confirmation, initial value and parameter changes.
        /// </summary>
        [Parameter]
        public Func<int, TModel>? CustomGetItem { get; set; }
        /// <summary>
        /// Replaces SelectBoxManager.GetFromInput when typed text or Kod is resolved directly to a
        /// record.
        /// </summary>
        [Parameter]
        public Func<string, TModel>? CustomTextGetItem { get; set; }
        /// <summary>
        /// When set, the display text is produced by compiling and running this expression on the
        /// chosen record instead of SelectBoxHelper.GetTextColumnValue.
        /// </summary>
        [Parameter]
        public Expression<Func<TModel, string>>? DisplayTextExpression { get; set; }
        /// <summary>
        /// Server-side grid source. When present, DataSource is unused, searches go through grid
        /// reloads, and keyboard navigation works with visible row indexes.
        /// </summary>
        [Parameter]
        public QuavinexSelectBoxGridDataSource<TModel, TGridDataModel, TPage>? DevExtremeDataSource { get; set; }
        #endregion

        #region Layout
        [Parameter]
        public string? NullText { get; set; } = "Seçiniz...";
        /// <summary>
        /// Callbacks the popup page can use to hand back its result. OpenPopupPage appends the
        /// callback that fits the current mode.
        /// </summary>
        [Parameter]
        public List<Func<object, Task>> PageFunctions { get; set; } = [];
        [Parameter]
        public string? HeaderText { get; set; } = null;
        [Parameter]
        public string? DropdownWidth { get; set; } = "max(40vw, 600px)";
        [Parameter]
        public string? DropdownMaxWidth { get; set; } = "70vw";
        [Parameter]
        public string? DropdownMinWidth { get; set; } = "40vw";
        [Parameter]
        public string? CssClass { get; set; } = null;
        [Parameter]
        public string? GridHeight { get; set; } = "60vh";
        [Parameter]
        public string? GridMaxHeight { get; set; } = "500px";
        [Parameter]
        public string? GridMinHeight { get; set; } = "300px";
        /// <summary>
        /// Renders only the display text. The dropdown and editor are not created, so the grid and
        /// dropdown references stay unset.
        /// </summary>
        [Parameter]
        public bool TextOnly { get; set; } = false;
        #endregion

        #region Behavior
        [Parameter]
        public bool IsReadOnly { get; set; } = false;
        /// <summary>
        /// When true, DisposeAsync tries to resolve typed text that was never searched, because an
        /// editor inside a grid cell can be removed before the debounce fires.
        /// </summary>
        [Parameter]
        public bool InGrid { get; set; } = false;
        #endregion

        #region Captures
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }
        #endregion

        #region Customization
        /// <summary>
        /// Extra parameters for the page opened by OpenPopupPage. In multiple mode a
        /// "MultipleValues" entry is written into it.
        /// </summary>
        [Parameter]
        public (string, object)[]? PageParameters { get; set; } = null;
        /// <summary>
        /// Identifies the bound form field. Form validation integration is active only when this
        /// and a cascaded EditContext are both present at initialization.
        /// </summary>
        [Parameter]
        public Expression<Func<int?>>? For { get; set; }
        #endregion

        #region Cascade
        [CascadingParameter] private EditContext? CascadedEditContext { get; set; }
        #endregion

        #endregion

        #region Lifecycle Methods

        /// <summary>
        /// One-time setup: forces full width, subscribes to form events, starts loading a preset
        /// Value, and fixes the grid configuration for single or multiple selection.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();


            // Varsayılan sınıflar
            CssClass ??= "";
            // A simple substring check, so a class list that already contains "w-100" is not
            // extended again.
            if (!CssClass.Contains("w-100"))
                CssClass += " w-100";


            // Bind ifadesi ve form kontrolü
            if (For != null && CascadedEditContext != null)
            {
                fieldIdentifier = FieldIdentifier.Create(For);
                // These handlers are removed in DisposeAsync under the same condition, so the
                // subscription and the cleanup stay paired.
                CascadedEditContext.OnFieldChanged += HandleFieldChanged;
                CascadedEditContext.OnValidationRequested += HandleValidationRequest;
            }

            if (Value != null && Value.Value != 0)
            {
                // Zero is treated as "no value" here. The load is started without awaiting, so the
                // first render may show empty text until the record arrives.
                _ = LoadInitialValueAsync();
            }
            // GridConfig'i özelleştir
            GridConfig = new GridConfig
            {
                EditMode = Y_Grid.GridEditMode.None,
                EnablePaging = true,
                ShowSelectionColumn = IsMultipleSelect,
                SelectionMode = IsMultipleSelect ? Y_Grid.GridSelectionMode.Multiple : Y_Grid.GridSelectionMode.Single,
                AllowSelectRowByClick = !IsMultipleSelect,
                ShowCommandColumn = false, // Komut sütunu olmasın
            };
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Keeps keyboard focus in the text box while the dropdown is open, so typing and arrow
            // keys keep working after clicks in the grid.
            if (isDropdownActive && textBox != null)
                await textBox.FocusAsync();

            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnParametersSetAsync()
        {

            // For types whose identity column does not allow zero, a bound 0 becomes null before
            // any comparison, so 0 and null behave alike.
            if (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)))
            {
                if (Value == 0)
                    Value = null;
            }

            bool shouldReload = _previousValue != Value;
            // A lookup runs whenever the bound id differs from the loaded record's id; for
            // example, Value changing from 5 to 7 while record 5 is loaded calls
            // LoadValueAsync(7), which empties the field when there is no record 7.
            if (Value != null && (selectedItem == null || SelectBoxHelper.GetIdentityColumnValue(selectedItem) != Value))
            {
                await LoadValueAsync(Value.Value);
            }
            else if (shouldReload)
            {
                // Reached when Value changed but no lookup was needed. A change to null empties
                // the field without notifying the parent, since the parent made the change.
                if (Value == null || (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)) && Value.Value == 0))
                {
                    await ClearSelectionAsync(false);
                }
            }
            // Stored after the comparison so the next parameter pass compares against this one.
            _previousValue = Value;

            // Columns are generated only when the parent gives none. They come from
            // SelectBoxHelper.GetColumns on TModel, even though the grid rows are TGridDataModel.
            if (GridColumns == null)
            {
                GridColumns = new List<GridColumnConfig>();
                var columns = SelectBoxHelper.GetColumns(typeof(TModel));

                // index gives each generated column its position in the order SelectBoxHelper
                // returns them.
                int index = 0;
                var builder = new GridColumnsBuilder();
                columns.ForEach(l =>
                {
                    var column = builder
                    .AddReadOnlyColumn(l.attribute.caption, l.propertyName, index++)
                    .MinWidth(l.attribute.minWidth)
                    .Width(l.attribute.width);

                    // Hidden columns stay in GridColumns, so LoadGridData still searches their
                    // fields.
                    if (!l.attribute.visable)
                        column.Hidden();

                    GridColumns.Add(column);
                });
            }

            await base.OnParametersSetAsync();
        }



        /// <summary>
        /// Resolves the Value present at initialization. It fills the text without raising
        /// ValueChanged but does raise SelectedItemChanged. Any error is written to the console
        /// rather than thrown, since nothing awaits this task.
        /// </summary>
        private async Task LoadInitialValueAsync()
        {
            try
            {
                TModel? item = CustomGetItem?.Invoke(Value.Value) ?? SelectBoxManager.Get<TModel>(Value.Value);
                if (item != null)
                {
                    await SetSelectedItemAsync(item, notifyParent: false);
                    await SelectedItemChanged.InvokeAsync(item);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading initial value: {ex.Message}");
            }
        }

        /// <summary>
        /// Resolves a new bound id from OnParametersSetAsync. It fills the text without raising
        /// ValueChanged, so the parent's own change is not echoed back, and it raises
        /// SelectedItemChanged with the record. An id with no record empties the field, again
        /// without notifying the parent.
        /// </summary>
        private async Task LoadValueAsync(int value)
        {
            try
            {
                // Also blocks the text-change handlers while the lookup runs. The finally block
                // resets it even if the lookup throws.
                isInternalUpdate = true;
                TModel? item = CustomGetItem?.Invoke(value) ?? SelectBoxManager.Get<TModel>(value);
                if (item != null)
                {
                    await SetSelectedItemAsync(item, notifyParent: false);
                    await SelectedItemChanged.InvokeAsync(item);
                }
                else
                {
                    await ClearSelectionAsync(false);
                }
            }
            finally
            {
                isInternalUpdate = false;
            }
        }

        /// <summary>
        /// Keyboard handling for the text box. Enter confirms or resolves, arrow keys open or move
        /// through the grid, Shift with an arrow extends a range in multiple mode, and Escape
        /// cancels.
        /// </summary>
        private async Task OnKeyUp(KeyboardEventArgs e)
        {
            if (e.Key == "Enter" || e.Key == "NumpadEnter")
            {
                // A pending debounce is cancelled so the text confirmed now is not searched again
                // 600 ms later.
                debounceTokenSource?.Cancel();

                if (isDropdownActive)
                {
                    await OnOkClicked();
                }
                else
                {
                    await OnDisplayTextChangedAsync(DisplayText);
                }
            }
            else if (e.Key == "ArrowDown" || e.Key == "ArrowUp")
            {
                // The first arrow press only opens the dropdown and loads it, and the next press
                // starts moving.
                if (!isDropdownActive)
                {
                    await OnDropdownButtonClick(true);
                    return;
                }

                int direction = e.Key == "ArrowDown" ? 1 : -1;

                // Without Shift, or in single mode, arrow keys move a single selection.
                if (e.ShiftKey && IsMultipleSelect)
                {
                    await NavigateGridWithShift(direction);
                }
                else
                {
                    _anchorRowIndex = -1; // Normal hareket

                    await NavigateGrid(direction);
                }
            }
            else if (e.Key == "Escape" && isDropdownActive)
            {
                await OnCancelClicked();
            }
        }
        // Manuel index takibi için değişken
        private int _focusedRowIndex = -1;
        /// <summary>
        /// Start of a Shift range. -1 means no range is in progress. Plain arrow movement and
        /// opening the dropdown reset it.
        /// </summary>
        private int _anchorRowIndex = -1;
        /// <summary>
        /// Moves the manually tracked focused index by one row, clamped to the rows present, and
        /// selects that row. It starts from -1, so the first ArrowDown selects row 0 and ArrowUp on
        /// row 0 stays on row 0. Rows are read by visible index from the grid for a server source,
        /// or taken from DataSource for the local list.
        /// </summary>
        private async Task NavigateGrid(int direction)
        {
            if (grid?.GridRef == null) return;

            // DevExtremeDataSource kullanırken, index tabanlı yaklaşım
            if (DevExtremeDataSource != null)
            {
                // With a server source only the rows the grid currently shows can be reached by
                // index.
                var visibleRowCount = grid.GridRef.GetVisibleRowCount();
                if (visibleRowCount == 0)
                    return;

                // Manuel index'i güncelle
                _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, visibleRowCount - 1);

                // Item'ı getir
                var item = grid.GridRef.GetDataItem(_focusedRowIndex);
                // The previous selection is removed before the new row is selected, so exactly one
                // row remains selected.
                if (item != null)
                {
                    // Seçimleri temizle
                    grid.GridRef.DeselectDataItems(grid.GridRef.SelectedDataItems!);

                    // Item'ı görünür yap
                    await grid.GridRef.MakeDataItemVisibleAsync(item);

                    grid.GridRef.SelectDataItem(selected: true, dataItem: item);
                }
            }
            else
            {
                // Normal liste kullanırken
                var totalCount = DataSource?.Count ?? 0;
                if (totalCount == 0)
                    return;

                // For example, with 3 rows and index 2, ArrowDown keeps 2.
                _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, totalCount - 1);

                var currentItem = DataSource[_focusedRowIndex];
                await grid.GridRef.MakeDataItemVisibleAsync(currentItem);
                grid.GridRef.SelectDataItem(selected: true, dataItem: currentItem);
            }
        }
        /// <summary>
        /// Selects every row between the anchor and the new focused index. For example, with focus
        /// on row 2, Shift+ArrowDown sets the anchor to 2 and selects rows 2–3, a second press
        /// selects 2–4, and Shift+ArrowUp then returns to 2–3.
        /// </summary>
        private async Task NavigateGridWithShift(int direction)
        {
            if (grid?.GridRef == null) return;

            // Anchor noktası yoksa mevcut odaklanmayı anchor yap
            if (_anchorRowIndex == -1)
                _anchorRowIndex = Math.Max(_focusedRowIndex, 0);

            // Yeni odaklanılan index
            int newIndex = _focusedRowIndex + direction;

            // İndekslerin geçerli sınırlar içinde kaldığından emin ol
            int totalRows = await GetRowCount();
            if (totalRows == 0)
                return;
            // The focused row stays within the rows present, while the anchor stays where the
            // range began.
            _focusedRowIndex = Math.Clamp(newIndex, 0, totalRows - 1);

            // Ordering the two ends lets the range grow in either direction from the anchor.
            int from = Math.Min(_anchorRowIndex, _focusedRowIndex);
            int to = Math.Max(_anchorRowIndex, _focusedRowIndex);

            // Tüm seçimleri temizle
            grid.GridRef.ClearSelection();

            // Yeni seçili item'ları topla
            var itemsToSelect = new List<object>();
            // Rows are collected first and selected in one call after the old selection has been
            // cleared, so the selection matches the range exactly.
            for (int i = from; i <= to; i++)
            {
                var item = await GetItemByIndex(i);
                if (item != null)
                    itemsToSelect.Add(item);
            }

            // Yeni odaklanan satırı görünür yap
            await grid.GridRef.MakeDataItemVisibleAsync(await GetItemByIndex(_focusedRowIndex));

            // Seçimleri yap
            grid.GridRef.SelectDataItems(itemsToSelect);
        }
        /// <summary>
        /// Row count for the active source: visible grid rows for a server source, otherwise the
        /// local list's length, or 0 when that list is missing.
        /// </summary>
        private async Task<int> GetRowCount()
        {
            if (DevExtremeDataSource != null)
                return grid.GridRef.GetVisibleRowCount();
            else
                return DataSource?.Count ?? 0;        
        }
        /// <summary>
        /// Row at a position for the active source. The local path returns null outside the list's
        /// bounds instead of throwing.
        /// </summary>
        private async Task<object?> GetItemByIndex(int index)
        {
            if (DevExtremeDataSource != null)
            {
                return  grid.GridRef.GetDataItem(index);
            }
            else
            {
                if (DataSource == null || index < 0 || index >= DataSource.Count)
                    return null;

                return DataSource[index];
            }
        }

        /// <summary>
        /// Resolves typed text straight to a record by code, outside the dropdown. It runs only
        /// when the dropdown is closed and TModel has an input identity column. Blank text and text
        /// with no match leave the current selection unchanged. A Selecting handler can still veto
        /// a match.
        /// </summary>
        private async Task OnDisplayTextChangedAsync(string text)
        {
            if (isInternalUpdate) return;

            // Whitespace-only text is not looked up and does not clear anything here. Clearing is
            // handled by the debounced path.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }


            // With the dropdown open, Enter confirms the grid choice instead, so text lookup is
            // skipped.
            if (!isDropdownActive && SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) != null)
            {
                TModel? item;
                if (CustomTextGetItem != null)
                    item = CustomTextGetItem.Invoke(text);
                else
                    item = SelectBoxManager.GetFromInput<TModel>(text);

                if (item == null)
                {
                    return;
                }

                var args = new SelectBoxSelectingEventArgs<TModel>(item);
                await Selecting.InvokeAsync(args);

                if (!args.Cancel)
                {
                    await SetSelectedItemAsync(item, true);
                }
            }
        }

        /// <summary>
        /// Fills the grid. The local path loads the full list and keeps rows where any GridColumns
        /// field contains the trimmed display text, ignoring case. The server path asks the grid to
        /// reload and waits until its data has arrived.
        /// </summary>
        private async Task LoadGridData()
        {
            gridLoading = true;

            if (DevExtremeDataSource == null)
            {
                // 1. Tüm veriyi al
                var rawList = CustomDataSource?.Invoke()
                              ?? SelectBoxManager.GetList<TGridDataModel>() ?? new();


                // 2. DisplayText (arama kriteri) boşsa tüm veriyi göster
                if (GridColumns == null || string.IsNullOrWhiteSpace(DisplayText))
                {
                    // No search text means all rows. This also covers opening the dropdown with an
                    // empty box.
                    DataSource = rawList;
                    gridLoading = false;
                    StateHasChanged();
                    return;
                }

                // 3. Arama metni
                var searchText = DisplayText.Trim();

                // 4. GridColumns'dan FieldName'leri al (reflection optimize)
                var fieldNames = GridColumns
                    .Select(c => c.FieldName)
                    .Where(f => !string.IsNullOrWhiteSpace(f))
                    .ToList();

                // Only public instance properties whose names match a column FieldName are
                // searched, so fields that are not listed as columns never match.
                var properties = typeof(TGridDataModel)
                    .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => fieldNames.Contains(p.Name))
                    .ToList();

                // 5. Arama: FieldName'lere göre LINQ filtre
                DataSource = rawList
                    .Where(item =>
                    {
                        foreach (var prop in properties)
                        {
                            // Null property values are skipped, so a row with all searched fields
                            // null never matches.
                            var value = prop.GetValue(item);
                            if (value == null) continue;

                            if (value is string str)
                            {
                                if (str.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                                    return true;
                            }
                            else
                            {
                                // Non-string values are compared through ToString; for example, a
                                // numeric Id of 123 matches the search "12".
                                if (value.ToString()?.Contains(searchText, StringComparison.OrdinalIgnoreCase) == true)
                                    return true;
                            }
                        }
                        return false;
                    })
                    .ToList();

                gridLoading = false;
                StateHasChanged();
            }
            else
            {
                // With no grid reference yet, nothing is reloaded.
                if(grid?.GridRef!= null)
                {
                    grid.GridRef.Reload();
                    await grid.GridRef.WaitForDataLoadAsync();
                }
            }
        }
        /// <summary>
        /// Opens the dropdown and, when loadData is true, loads its rows. It does nothing in
        /// read-only or text-only mode.
        /// </summary>
        private async Task OnDropdownButtonClick(bool loadData = true)
        {
            if (IsReadOnly || TextOnly)
                return;

            // Each opening starts keyboard navigation from no row and no range.
            _focusedRowIndex = -1;
            _anchorRowIndex = -1;
            if (DevExtremeDataSource != null)
            {
                // Gives the server-side source a reference to this component. DisposeAsync clears
                // it again.
                DevExtremeDataSource.SelectBox = this;
            }

            // DxDropDown kullandığımızdan target kullanmieyacalayacağız
            await dropdown.ShowAsync();
            // Set here as well as in the Shown callback, so the state is correct before that event
            // arrives.
            isDropdownActive = true;
              IsLoadGridData = true;

            // The debounced search passes false because it reloads the grid itself right after.
            if (!loadData)
                return;

            await ReloadGridAsync();
        }

        /// <summary>
        /// A double click confirms only in single mode. In multiple mode clicks toggle rows
        /// instead.
        /// </summary>
        private async Task OnRowDoubleClick(GridRowClickEventArgs e)
        {
            if (!IsMultipleSelect)
            {
                await OnOkClicked();
            }
        }

        /// <summary>
        /// Keeps selectedItems in step with the grid's checked rows in multiple mode, mapping each
        /// row to a TModel by identity value and skipping rows that cannot be mapped. Nothing is
        /// reported to the parent until OK.
        /// </summary>
        private async Task OnGridSelectionChanged(IReadOnlyList<object> selection)
        {
            if (IsMultipleSelect)
            {
                // The grid's rows of type TGridDataModel are mapped to records by identity.
                if (selection?.OfType<TGridDataModel>() is { } selectedModels)
                {
                    selectedItems.Clear();

                    List<TModel> filteredItems = new List<TModel>();
                    foreach (var gridModel in selectedModels)
                    {
                        int? id = SelectBoxHelper.GetIdentityColumnValue(gridModel);
                        if (id != null)
                        {
                            TModel? item = CustomGetItem?.Invoke(id.Value) ?? SelectBoxManager.Get<TModel>(id.Value);
                            if (item != null)
                                filteredItems.Add(item);
                        }
                    }
                    selectedItems = filteredItems;
                }
            }
        }

        /// <summary>
        /// Commits the dropdown choice. Multiple mode reports ids, records and a count text. Single
        /// mode maps the grid's selected row to a record, lets Selecting veto it, and then sets or
        /// clears the value. In every case the finally block closes the dropdown and empties the
        /// local rows, even on the early return after clearing.
        /// </summary>
        private async Task OnOkClicked()
        {
            try
            {
                if (IsMultipleSelect)
                {
                    // -1 marks items without an identity value, and those are filtered out; for
                    // example, records with ids 3, null and 8 give [3, 8].
                    SelectedValues = selectedItems.Select(x => SelectBoxHelper.GetIdentityColumnValue(x) ?? -1).Where(x => x != -1).ToList();
                    await SelectedValuesChanged.InvokeAsync(SelectedValues);
                    await SelectedItemsChanged.InvokeAsync(selectedItems);

                    // The count text is written to the field with the guard set, so the summary
                    // text does not start a search.
                    isInternalUpdate = true;
                    displayText = $"{SelectedValues.Count} öğe seçildi";

                    await DisplayTextChanged.InvokeAsync(displayText);
                    isInternalUpdate = false;
                }
                else
                {
                    // With no row selected in single mode, OK only closes the dropdown and the
                    // current value stays.
                    var selectedGridModel = grid?.GridRef?.SelectedDataItem as TGridDataModel;
                    if (selectedGridModel != null)
                    {
                        TModel? item = null;

                        int? id = SelectBoxHelper.GetIdentityColumnValue(selectedGridModel);
                        if (id != null)
                        {
                            TModel? foundItem = CustomGetItem?.Invoke(id.Value) ?? SelectBoxManager.Get<TModel>(id.Value);
                            if (foundItem != null)
                                item = foundItem;
                        }

                        var args = new SelectBoxSelectingEventArgs<TModel>(item);
                        await Selecting.InvokeAsync(args);

                        if (!args.Cancel)
                        {
                            if (item == null)
                            {
                                await ClearSelectionAsync(true);
                                return;
                            }
                            await SetSelectedItemAsync(item, true);
                        }
                    }
                }
            }
            finally
            {
                // Closing also raises the Closed event, which turns off isDropdownActive and
                // IsLoadGridData.
                await dropdown.CloseAsync();
                DataSource.Clear();
            }
        }
        /// <summary>
        /// Closes the dropdown and discards the loaded rows without changing the value.
        /// </summary>
        private async Task OnCancelClicked()
        {
            await dropdown.CloseAsync();
            DataSource.Clear();
        }

        /// <summary>
        /// Makes a record the current selection: stores it, derives the display text, records that
        /// text as already searched, optionally raises ValueChanged, DisplayTextChanged and
        /// SelectedItemChanged in that order, and tells the form that the field changed.
        /// </summary>
        private async Task SetSelectedItemAsync(TModel item, bool notifyParent)
        {
            try
            {
                isInternalUpdate = true;
                selectedItem = item;

                var value = SelectBoxHelper.GetIdentityColumnValue(item);
                // A DisplayTextExpression takes precedence over the helper's text column. It is
                // compiled on each call.
                if (DisplayTextExpression != null)
                {
                    displayText = DisplayTextExpression.Compile().Invoke(item);
                }
                else
                {
                    displayText = SelectBoxHelper.GetTextColumnValue(item) ?? string.Empty;
                }
                // Recording the chosen text as the last search stops the debounce from searching
                // for the record's own name.
                _lastSearchText = DisplayText;
                // Parameter-driven loads pass false, so the parent is not told about a value it
                // just set.
                if (notifyParent)
                {
                    await ValueChanged.InvokeAsync(value);
                    await DisplayTextChanged.InvokeAsync(displayText);
                    await SelectedItemChanged.InvokeAsync(item);
                }

                // The form is notified even without parent callbacks, so validation and the
                // invalid CSS class refresh after every selection.
                if (CascadedEditContext != null && fieldIdentifier != null)
                    CascadedEditContext.NotifyFieldChanged(fieldIdentifier.Value);
            }
            finally
            {
                isInternalUpdate = false;
            }
        }

        /// <summary>
        /// Empties the selection, the text and, in multiple mode, both lists. It notifies the
        /// parent with nulls and the emptied lists when asked, then notifies the form and renders.
        /// </summary>
        private async Task ClearSelectionAsync(bool notifyParent)
        {
            try
            {
                isInternalUpdate = true;
                selectedItem = default;
                displayText = string.Empty;

                // The lists are emptied in place rather than replaced.
                if (IsMultipleSelect)
                {
                    selectedItems.Clear();
                    SelectedValues.Clear();
                }
                // ValueChanged, DisplayTextChanged and SelectedItemChanged all receive null.
                // Multiple mode also reports the now empty lists.
                if (notifyParent)
                {
                    await ValueChanged.InvokeAsync(null);
                    await DisplayTextChanged.InvokeAsync(null);
                    await SelectedItemChanged.InvokeAsync(null);

                    if (IsMultipleSelect)
                    {
                        await SelectedValuesChanged.InvokeAsync(SelectedValues);
                        await SelectedItemsChanged.InvokeAsync(selectedItems);
                    }
                }

                if (CascadedEditContext != null && fieldIdentifier != null)
                    CascadedEditContext.NotifyFieldChanged(fieldIdentifier.Value);
            }
            finally
            {
                isInternalUpdate = false;

                // Rendering happens in finally, so the emptied text shows even if a callback
                // throws.
                StateHasChanged();
            }
        }
        #endregion

        #region Form Validation Integration
        /// <summary>
        /// Adds the "invalid" class when the bound field has validation messages and removes it
        /// when it has none, reacting only to changes of this component's field.
        /// </summary>
        private void HandleFieldChanged(object? sender, FieldChangedEventArgs e)
        {
            if (CascadedEditContext == null) return;

            CssClass ??= "";

            if (e.FieldIdentifier.Equals(fieldIdentifier) && fieldIdentifier != null)
            {
                if (CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any())
                {
                    if (!CssClass.Contains("invalid"))
                        CssClass += " invalid";
                }
                else if (CssClass.Contains("invalid"))
                {
                    // Every occurrence of "invalid" is removed and the leading space is left
                    // behind.
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
        /// <summary>
        /// Same class toggle as HandleFieldChanged, run when the whole form is validated, so the
        /// field shows its state even if it was never edited.
        /// </summary>
        private void HandleValidationRequest(object? sender, ValidationRequestedEventArgs e)
        {
            if (CascadedEditContext == null) return;

            CssClass ??= "";

            if (fieldIdentifier != null)
            {
                if (CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any())
                {
                    if (!CssClass.Contains("invalid"))
                        CssClass += " invalid";
                }
                else if (CssClass.Contains("invalid"))
                {
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
        #endregion

        #region Public API
        /// <summary>
        /// Set by OpenAsync while it waits; the dropdown's Closed handler runs it.
        /// </summary>
        private Action? openClosed;

        /// <summary>
        /// Opens the dropdown and waits for the next SelectedItemChanged, returning that record, or
        /// null if the selection is cleared. While it waits, SelectedItemChanged is replaced by a
        /// wrapper that calls the original callback, completes the task and then puts the original
        /// back. Closing the dropdown without a pick (cancel, Escape, an outside click, a cancelled
        /// Selecting, OK with no row) also returns null and puts the original back, except through
        /// the add button, whose page's pick completes the task; a read-only or text-only box opens
        /// nothing and returns null.
        /// </summary>
        public async Task<TModel?> OpenAsync()
        {
            await OnDropdownButtonClick(true);
            if (!isDropdownActive)
                return null;

            var tcs = new TaskCompletionSource<TModel?>();
            // The original callback is kept so the parent still receives the change before the
            // awaited task completes.
            var originalCallback = SelectedItemChanged;

            SelectedItemChanged = EventCallback.Factory.Create<TModel?>(this, async (item) =>
            {
                await originalCallback.InvokeAsync(item);
                tcs.TrySetResult(item);
                // The original callback is restored after the first call, so later selections no
                // longer touch this TaskCompletionSource.
                SelectedItemChanged = originalCallback;
            });
            openClosed = () =>
            {
                openClosed = null;
                if (tcs.TrySetResult(null))
                    SelectedItemChanged = originalCallback;
            };

            return await tcs.Task;
        }
        /// <summary>
        /// Public render trigger. ReloadGridAsync uses it so the grid receives its loading flags
        /// before reloading.
        /// </summary>
        public void RefreshState()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Starts clearing with parent notification and returns without waiting for it to finish.
        /// </summary>
        public void Clear()
        {
            _ = ClearSelectionAsync(true);
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Unsubscribes from the form events under the same condition used to subscribe, and
        /// detaches the server-side source from this component. Inside a grid it resolves text that
        /// was typed but never searched by running the code lookup once more before the editor
        /// disappears.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Form integration temizliği
            if (fieldIdentifier != null && CascadedEditContext != null)
            {
                CascadedEditContext.OnFieldChanged -= HandleFieldChanged;
                CascadedEditContext.OnValidationRequested -= HandleValidationRequest;
            }

            // Data source cleanup
            if (DevExtremeDataSource != null)
                DevExtremeDataSource.SelectBox = null;

            // Tabloda son denetim
            if (InGrid && !string.IsNullOrWhiteSpace(displayText) && _lastSearchText != displayText)
                await OnDisplayTextChangedAsync(displayText);

        }
        #endregion
    }
}
