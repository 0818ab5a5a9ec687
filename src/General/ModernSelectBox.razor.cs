/*
 * Provides a lookup editor made of a text box and a popup grid of TModel records, placed under the
 * text box. It keeps a selected item, its integer identity, its display text and an optional code
 * in sync with two-way bound parameters. Typed text waits 600 ms and then drives a grid search,
 * while Enter or the Kod parameter resolves a record by code without opening the grid. Grid rows
 * come either from an in-memory list filtered here or from a remote data source that the grid
 * reloads. A grid choice is applied only on OK, Enter or a double click, after the cancellable
 * Selecting callback, and the isInternalUpdate flag stops the component's own writes from starting
 * another search or lookup.
 */
using QUAVINEXModels.Interfaces;
using Client.Components.Grid;
using Client.Components.General;
using Client.Components.General.Y_Grid;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Reflection;
using Task = System.Threading.Tasks.Task;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace Client.Components.General;

/// <summary>
/// The component renders itself in BuildRenderTree rather than from markup, so every element,
/// parameter and callback of the text box and popup is wired up in code below.
/// </summary>
public class ModernSelectBox<TModel> : ComponentBase, IAsyncDisposable
    where TModel : class,IBYMApiModel,new()
{
    #region DI Properties
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private TabLayoutManager TabPageManager { get; set; }
    [Inject] private SelectBoxManager SelectBoxManager { get; set; }
    [Inject] private IStringLocalizer<Resource> Localizer { get; set; }
    [Inject] private PermissionManager permissionManager { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private ShortcutManager ShortcutManager { get; set; }
    [Inject] LoadingManager LoadingManager { get; set; }

    #endregion

    /// <summary>
    /// Replaced in OnInitialized by a configuration built from IsMultipleSelect.
    /// </summary>
    private GridConfig GridConfig { get; set; } = new GridConfig();
    /// <summary>
    /// Unique per instance because the popup finds its anchor through this id used as a CSS
    /// selector, so two select boxes on one page must not share it.
    /// </summary>
    private string textBoxId = $"selectbox_{Guid.NewGuid():N}";
    private DxDropDown dropdown;
    public DxTextBox textBox;
    /// <summary>
    /// Drives the loading panel over the grid. It is set true before every load and cleared by a
    /// local load or by the panel's VisibleChanged callback.
    /// </summary>
    public bool gridLoading = true;
    /// <summary>
    /// True while the component writes displayText, Kod or the selection itself. The DisplayText
    /// setter and OnDisplayTextChangedAsync skip their search and lookup while it is set, so
    /// SetSelectedItemAsync can assign Kod without starting a code lookup.
    /// </summary>
    private bool isInternalUpdate = false;
    /// <summary>
    /// Mirrors whether the popup is open; the Shown and Closed callbacks and OnDropdownButtonClick
    /// set it. It decides whether Enter confirms or looks up a code, and whether short texts
    /// search.
    /// </summary>
    private bool isDropdownActive = false;
    /// <summary>
    /// In-memory grid rows, used only when no DevExtremeDataSource is given. LoadGridData fills it,
    /// and confirming or cancelling the popup empties it.
    /// </summary>
    private List<TModel> DataSource = new();
    public YGrid<TModel> grid;
    /// <summary>
    /// Passed to the grid as LoadData. It becomes true when the popup opens or reloads and is reset
    /// when the popup closes.
    /// </summary>
    public bool IsLoadGridData = false;
    private TModel selectedItem;
    /// <summary>
    /// Holds the grid's multi-selection until it is confirmed; a single selection is read straight
    /// from the grid at confirm time.
    /// </summary>
    private List<TModel> selectedItems = new();
    private string displayText = string.Empty;

    [Parameter] public int? Value { get; set; }
    [Parameter] public EventCallback<int?> ValueChanged { get; set; }

    [Parameter]
    public string Kod
    {
        get => _kod;
        set
        {
            // Codes apply only to models that have an input identity column; for any other model
            // the assignment is dropped and Kod stays null.
            if (SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) == null)
                return;
            // Assigning the same code again does not repeat the lookup.
            if (_kod == value)
                return;

            _kod = value;
            // Looks the code up and applies the matching record. When SetSelectedItemAsync assigns
            // Kod, isInternalUpdate makes this lookup return at once.
            OnDisplayTextChangedAsync(value);
        }
    }
    [Parameter] public EventCallback<string> KodChanged { get; set; }

    [Parameter]
    public string DisplayText
    {
        get => displayText;
        set
        {
            if (displayText != value)
            {
                // Null is stored as empty, so the debounce can read Length without a null check.
                displayText = value ?? string.Empty;

                // Only edits from the user or the parent start a debounced search; internal writes
                // go through the field with the flag raised.
                if (!isInternalUpdate)
                {
                    DebounceDisplayTextChangedAsync(displayText);
                }
            }
        }
    }

    /// <summary>
    /// Replaced on every edit, and cancelling the previous source abandons the earlier pending
    /// search.
    /// </summary>
    private CancellationTokenSource debounceTokenSource;
    /// <summary>
    /// The last text that was searched or selected. The same text is not searched twice, and
    /// DisposeAsync compares the shown text against it.
    /// </summary>
    private string _lastSearchText;
    string _kod;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // In TextOnly mode only a span with the display text is rendered, with no popup, grid or
        // editor.
        if (TextOnly)
        {
            builder.OpenElement(72, "span");
            builder.AddContent(73, DisplayText);
            builder.CloseElement();
            return;
        }

        // The dropdown is rendered before the text box but is positioned under it through
        // PositionTarget, so it opens below the editor.
        builder.OpenComponent<DxDropDown>(0);
        builder.AddComponentParameter(1, "BodyCssClass", "bym-selectbox-dropdown");
        builder.AddComponentParameter(2, "FooterCssClass", "bym-selectbox-footer");
        builder.AddComponentParameter(3, "FooterVisible", true);
        builder.AddComponentParameter(4, "Shown", EventCallback.Factory.Create<DropDownShownEventArgs>(this, () =>
        {
            isDropdownActive = true;
        }));
        builder.AddComponentParameter(5, "Closed", EventCallback.Factory.Create<DropDownClosedEventArgs>(this, () =>
        {
            // Closing the popup by any route marks it inactive and stops the grid from loading
            // until it is opened again.
            isDropdownActive = false;
            IsLoadGridData = false;
            openClosed?.Invoke();
        }));
        // Clicking the text box leaves the popup open, so the user can keep typing to narrow the
        // search.
        builder.AddComponentParameter(6, "PreventCloseOnPositionTargetClick", true);
        builder.AddComponentParameter(7, "CloseMode", DropDownCloseMode.Close);
        builder.AddComponentParameter(8, "PositionMode", DropDownPositionMode.Bottom);
        builder.AddComponentParameter(9, "PositionTarget", "#" + textBoxId);
        builder.AddComponentParameter(10, "Width", DropdownWidth);
        builder.AddComponentParameter(11, "MaxWidth", DropdownMaxWidth);
        builder.AddComponentParameter(12, "MinWidth", DropdownMinWidth);
        builder.AddAttribute(13, "HeaderTemplate", (RenderFragment<IPopupElementInfo>)(context => header =>
        {
            header.OpenElement(14, "div");
            header.AddAttribute(15, "class", "bym-selectbox-header");
            header.OpenElement(16, "h5");
            header.AddAttribute(17, "class", "mb-0");
            header.AddContent(18, HeaderText);
            header.CloseElement();
            header.CloseElement();
        }));
        builder.AddAttribute(19, "BodyTemplate", (RenderFragment<IPopupElementInfo>)(context => body =>
        {
            body.OpenComponent<DxLoadingPanel>(20);
            body.AddComponentParameter(21, "IsContentBlocked", true);
            body.AddComponentParameter(22, "ApplyBackgroundShading", true);
            body.AddComponentParameter(23, "Text", "Veriler yükleniyor...");
            body.AddComponentParameter(24, "Visible", gridLoading);
            // Lets the panel hide itself, keeping gridLoading in step with what is shown.
            body.AddComponentParameter(25, "VisibleChanged", EventCallback.Factory.Create<bool>(this, visible => gridLoading = visible));
            body.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<YGrid<TModel>>(27);
                content.AddComponentParameter(28, "Config", GridConfig);
                content.AddComponentParameter(29, "Columns", GridColumns);
                // With a remote data source the in-memory list is not passed, so the grid always
                // has exactly one row source.
                content.AddComponentParameter(30, "DataSource", DevExtremeDataSource != null ? null : DataSource);
                content.AddComponentParameter(31, "DevExtremeDataSource", DevExtremeDataSource);
                content.AddComponentParameter(32, "LoadData", IsLoadGridData);
                content.AddComponentParameter(33, "style", $"height: {GridHeight}; max-height: {GridMaxHeight}; min-height: {GridMinHeight};");
                // Selection changes matter only in multi-select mode; single mode reads
                // SelectedDataItem when the choice is confirmed.
                content.AddComponentParameter(34, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnGridSelectionChanged));
                content.AddComponentParameter(35, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowDoubleClick));
                // Keyboard navigation, reload and confirm all need this reference, and it stays
                // null until the popup body has rendered.
                content.AddComponentReferenceCapture(36, reference => grid = (YGrid<TModel>)reference);
                content.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.AddAttribute(37, "FooterTemplate", (RenderFragment<IPopupElementInfo>)(context => footer =>
        {
            footer.OpenElement(38, "div");
            footer.AddAttribute(39, "class", "d-flex justify-content-end gap-2 p-2");
            footer.OpenComponent<DxButton>(40);
            footer.AddComponentParameter(41, "Text", "Tamam");
            footer.AddComponentParameter(42, "RenderStyle", ButtonRenderStyle.Primary);
            footer.AddComponentParameter(43, "SizeMode", SizeMode.Medium);
            footer.AddComponentParameter(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnOkClicked));
            footer.CloseComponent();
            footer.OpenComponent<DxButton>(46);
            footer.AddComponentParameter(47, "Text", "İptal");
            footer.AddComponentParameter(48, "RenderStyle", ButtonRenderStyle.Secondary);
            footer.AddComponentParameter(49, "SizeMode", SizeMode.Medium);
            footer.AddComponentParameter(50, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancelClicked));
            footer.CloseComponent();
            footer.CloseElement();
        }));
        builder.AddComponentReferenceCapture(51, reference => dropdown = (DxDropDown)reference);
        builder.CloseComponent();

        builder.OpenComponent<DxTextBox>(52);
        builder.AddComponentParameter(53, "Id", textBoxId);
        // OnInput pushes every keystroke through TextChanged into the DisplayText setter, which
        // feeds the debounce.
        builder.AddComponentParameter(54, "BindValueMode", BindValueMode.OnInput);
        builder.AddComponentParameter(55, "ShowValidationIcon", false);
        builder.AddComponentParameter(56, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.AddComponentParameter(57, "CssClass", CssClass);
        builder.AddComponentParameter(58, "NullText", NullText);
        builder.AddMultipleAttributes(59, AdditionalAttributes);
        builder.AddComponentParameter(60, "ReadOnly", IsReadOnly);
        // Keys are handled on keyup, after the text box has already taken the character.
        builder.AddComponentParameter(61, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyUp));
        builder.AddComponentParameter(62, "Text", DisplayText);
        builder.AddComponentParameter(63, "TextChanged", EventCallback.Factory.Create<string>(this, text => DisplayText = text));
        builder.AddComponentParameter(64, "TextExpression", (Expression<Func<string>>)(() => DisplayText));
        builder.AddAttribute(65, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenComponent<DxEditorButton>(66);
            buttons.AddComponentParameter(67, "IconCssClass", "fas fa-angle-down fs-5 text-muted");
            buttons.AddComponentParameter(68, "Tooltip", "Listeden Seç");
            buttons.AddComponentParameter(69, "CssClass", "border-0");
            // This button opens the popup and loads rows at once. The debounced path instead opens
            // it without loading and then reloads on its own.
            buttons.AddComponentParameter(70, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDropdownButtonClick(true)));
            buttons.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(71, reference => textBox = (DxTextBox)reference);
        builder.CloseComponent();
    }

    /// <summary>
    /// Only the last of several quick edits survives. If "a", "ab" and "abc" are typed within 600
    /// ms, the first two delays are cancelled and only "abc" goes on.
    /// </summary>
    private async Task DebounceDisplayTextChangedAsync(string value)
    {
        debounceTokenSource?.Cancel();
        debounceTokenSource = new CancellationTokenSource();
        var token = debounceTokenSource.Token;

        try
        {
            // A cancelled delay throws TaskCanceledException, which the catch below absorbs.
            await Task.Delay(600, token);

            if (token.IsCancellationRequested)
                return;

            // Emptying the box clears any held value and notifies the parent. The method then goes
            // on, so an open popup reloads with an empty search.
            if (string.IsNullOrEmpty(value))
            {
                if (Value != null)
                    await ClearSelectionAsync(notifyParent: true);
            }

            // With the popup closed, texts under three characters do nothing: "ab" is ignored,
            // while "abc" opens the popup and searches. With the popup open, any length, including
            // empty, reloads.
            if (!isDropdownActive && value.Length < 3)
                return;

            // Skips a reload for unchanged text, for example the text a selection has just written
            // into _lastSearchText.
            if (_lastSearchText == value)
                return;

            _lastSearchText = value;

            // Opens the popup without loading, because ReloadGridAsync below loads anyway; this
            // avoids loading twice.
            if (!isDropdownActive)
                await OnDropdownButtonClick(false);

            await ReloadGridAsync();
        }
        catch (TaskCanceledException)
        {
            // Bilerek yok: Görmezden geliyor
        }
    }

    private async Task ReloadGridAsync()
    {
        // For a remote source, the flags are set and a re-render is requested first, so the grid
        // receives LoadData true and shows the panel before Reload runs.
        if (DevExtremeDataSource != null && grid?.GridRef != null)
        {
            gridLoading = true;
            IsLoadGridData = true;

            RefreshState();
            grid.GridRef.Reload();
        }
        else
        {
            // For a local source, or a remote one whose grid has not rendered yet, LoadGridData
            // handles the load; for the remote case it does nothing until the grid exists.
            await LoadGridData();
        }
    }

    [Parameter] public EventCallback<string> DisplayTextChanged { get; set; }


    /// <summary>
    /// Read once in OnInitialized to build GridConfig. It also switches confirm, clear and keyboard
    /// range selection between single and multiple modes.
    /// </summary>
    [Parameter] public bool IsMultipleSelect { get; set; } = false;
    /// <summary>
    /// In multi mode OK replaces this list with the confirmed ids. ClearSelectionAsync clears it in
    /// place, which also empties the list instance the parent passed in.
    /// </summary>
    [Parameter] public List<int> SelectedValues { get; set; } = new();
    [Parameter] public EventCallback<List<int>> SelectedValuesChanged { get; set; }

    [Parameter] public EventCallback<TModel> SelectedItemChanged { get; set; }
    [Parameter] public EventCallback<List<TModel>> SelectedItemsChanged { get; set; }

    /// <summary>
    /// Raised before a selection is applied; setting Cancel on the args keeps the current
    /// selection.
    /// </summary>
    [Parameter] public EventCallback<SelectBoxSelectingEventArgs<TModel>> Selecting { get; set; }

    [Parameter] public List<GridColumnConfig> GridColumns { get; set; }
    /// <summary>
    /// Takes precedence over SelectBoxManager.GetList when the local grid rows are loaded.
    /// </summary>
    [Parameter] public Func<List<TModel>>? CustomDataSource { get; set; }
    /// <summary>
    /// Takes precedence over SelectBoxManager.Get for lookups by id, and on OK it is also used to
    /// re-fetch the chosen rows.
    /// </summary>
    [Parameter] public Func<int, TModel>? CustomGetItem { get; set; }
    [Parameter] public Func<string, TModel>? CustomTextGetItem { get; set; }
    /// <summary>
    /// When set, this decides the shown text instead of the model's text column. It is compiled
    /// again on each selection.
    /// </summary>
    [Parameter] public Expression<Func<TModel, string>>? DisplayTextExpression { get; set; }

    [Parameter] public QuavinexSelectBoxGridDataSource<TModel>? DevExtremeDataSource { get; set; }


    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string DropdownWidth { get; set; } = "max(40vw, 600px)";
    [Parameter] public string DropdownMaxWidth { get; set; } = "70vw";
    [Parameter] public string DropdownMinWidth { get; set; } = "40vw";

    [Parameter] public string GridHeight { get; set; } = "60vh";
    [Parameter] public string GridMaxHeight { get; set; } = "500px";
    [Parameter] public string GridMinHeight { get; set; } = "300px";

    [Parameter] public string NullText { get; set; } = "Seçiniz...";
    [Parameter] public string CssClass { get; set; }
    [Parameter] public bool TextOnly { get; set; } = false;
    [Parameter] public bool IsReadOnly { get; set; } = false;
    /// <summary>
    /// In grid mode, disposal tries to resolve any typed text that was never searched as a code.
    /// </summary>
    [Parameter] public bool InGrid { get; set; } = false;
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> AdditionalAttributes { get; set; }
    bool GridLoadData { get; set; } = true;

    /// <summary>
    /// Together with a cascaded EditContext, this links the box to form validation; without either
    /// one, no invalid styling is applied.
    /// </summary>
    [Parameter] public Expression<Func<int?>>? For { get; set; }

    [CascadingParameter]
    private EditContext CascadedEditContext { get; set; }

    FieldIdentifier? fieldIdentifier;

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Appends w-100 once so the editor fills its container. The same class string also carries
        // the invalid marker.
        CssClass ??= "";
        if (!CssClass.Contains("w-100"))
            CssClass += " w-100";
        // Handlers are attached only here, and DisposeAsync detaches them under the same
        // condition, since fieldIdentifier is set nowhere else.
        if (For != null && CascadedEditContext != null)
        {
            fieldIdentifier = FieldIdentifier.Create(For);
            CascadedEditContext.OnFieldChanged += HandleFieldChanged;
            CascadedEditContext.OnValidationRequested += HandleValidationRequest;
        }

        // A value of zero counts as no initial selection here.
        if (Value.HasValue && Value != 0)
            LoadInitialValueAsync();
        // Multi mode selects through a checkbox column with row-click selection turned off; single
        // mode selects a row by clicking it.
        GridConfig = new GridConfig()
        {
            EditMode = Y_Grid.GridEditMode.None,
            EnablePaging = true,
            ShowSelectionColumn = IsMultipleSelect,
            SelectionMode = IsMultipleSelect ? Y_Grid.GridSelectionMode.Multiple : Y_Grid.GridSelectionMode.Single,
            AllowSelectRowByClick = !IsMultipleSelect,
            ShowCommandColumn = false,
        };
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // While the popup is open, focus goes back to the text box after every render, so typing
        // and arrow keys keep reaching OnKeyUp.
        if (isDropdownActive && textBox != null)
        {
            await textBox.FocusAsync();
        }
        await base.OnAfterRenderAsync(firstRender);
    }
    /// <summary>
    /// The last Value seen, so the selection is cleared only when the parent actually changes it to
    /// empty.
    /// </summary>
    private int? _previousValue;
    protected override async Task OnParametersSetAsync()
    {
        // For models whose identity may not be zero, a zero from the parent means no selection.
        if (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)) && Value == 0)
            Value = null;

        // Loads when the parent's value differs from the held item's identity, for example Value 7
        // while item 5 is shown; a Value with no record empties the box. When Value goes from 5 to
        // null, the box clears without notifying the parent, since the parent made the change.
        if (Value.HasValue && (selectedItem == null || SelectBoxHelper.GetIdentityColumnValue(selectedItem) != Value))
            await LoadValueAsync(Value.Value);
        else if (_previousValue != Value && (Value == null || (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)) && Value == 0)))
            await ClearSelectionAsync(false);

        _previousValue = Value;

        // Without explicit columns, they are built from SelectBoxHelper.GetColumns with increasing
        // indexes. Columns whose visable flag is false are hidden but still searched, because
        // LoadGridData filters over every column field name.
        if (GridColumns == null)
        {
            GridColumns = new List<GridColumnConfig>();

            var columns = SelectBoxHelper.GetColumns(typeof(TModel));
            int index = 0;
            var builder = new GridColumnsBuilder();
            columns.ForEach(l =>
            {
                var column = builder.AddReadOnlyColumn(l.attribute.caption, l.propertyName, index++)
                    .MinWidth(l.attribute.minWidth)
                    .Width(l.attribute.width);
                if (!l.attribute.visable)
                    column.Hidden();

                GridColumns.Add(column);
            });
        }
        await base.OnParametersSetAsync();
    }

    private async Task LoadInitialValueAsync()
    {
        try
        {
            // CustomGetItem takes precedence over SelectBoxManager for the lookup.
            var item = CustomGetItem?.Invoke(Value.Value) ?? SelectBoxManager.Get<TModel>(Value.Value);
            if (item != null)
            {
                // Raises only SelectedItemChanged, not ValueChanged, because the parent already
                // holds this value; a failure is only written to the console and leaves the box
                // empty.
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
    /// Same lookup as the initial load, but isInternalUpdate stays raised for the whole call and
    /// exceptions are not caught. An id with no record empties the box without notifying the
    /// parent.
    /// </summary>
    private async Task LoadValueAsync(int value)
    {
        try
        {
            isInternalUpdate = true;
            var item = CustomGetItem?.Invoke(value) ?? SelectBoxManager.Get<TModel>(value);
            if (item != null)
            {
                await SetSelectedItemAsync(item, notifyParent: false);
                await SelectedItemChanged.InvokeAsync(item);
            }
            else
                await ClearSelectionAsync(false);
        }
        finally
        {
            isInternalUpdate = false;
        }
    }

    private async Task OnKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" || e.Key == "NumpadEnter")
        {
            // Cancels any pending debounced search, so it cannot reopen or reload the popup after
            // Enter. With the popup open Enter confirms; with it closed, the text is treated as a
            // code.
            debounceTokenSource?.Cancel();
            if (isDropdownActive)
                await OnOkClicked();
            else
                await OnDisplayTextChangedAsync(DisplayText);
            return;
        }

        if (e.Key == "ArrowDown" || e.Key == "ArrowUp")
        {
            // An arrow key on a closed popup opens it and loads rows. Shift with an arrow extends
            // a range in multi mode, and a plain arrow drops the range anchor.
            if (!isDropdownActive)
                await OnDropdownButtonClick();
            else if (e.ShiftKey && IsMultipleSelect)
                await NavigateGridWithShift(e.Key == "ArrowDown" ? 1 : -1);
            else
            {
                _anchorRowIndex = -1;
                await NavigateGrid(e.Key == "ArrowDown" ? 1 : -1);
            }
            return;
        }

        if (e.Key == "Escape" && isDropdownActive)
        {
            await OnCancelClicked();
            return;
        }
    }
    /// <summary>
    /// Moves the single focus index and selects that row. Starting from -1, ArrowDown gives 0 and
    /// ArrowUp clamps -2 to 0; with 10 rows, Down from row 9 stays at 9.
    /// </summary>
    private async Task NavigateGrid(int direction)
    {
        if (grid?.GridRef == null)
            return;

        if (DevExtremeDataSource != null)
        {
            // For a remote source, only the rows the grid currently shows are counted.
            var total = grid.GridRef.GetVisibleRowCount();
            if (total == 0)
                return;

            _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, total - 1);

            var item = grid.GridRef.GetDataItem(_focusedRowIndex);
            if (item != null)
            {
                // The previous selection is removed first, so only the focused row stays selected.
                grid.GridRef.DeselectDataItems(grid.GridRef.SelectedDataItems);
                await grid.GridRef.MakeDataItemVisibleAsync(item);
                grid.GridRef.SelectDataItem(item, true);
            }
        }
        else
        {
            var total = DataSource?.Count ?? 0;
            if (total == 0)
                return;

            _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, total - 1);

            var item = DataSource[_focusedRowIndex];
            await grid.GridRef.MakeDataItemVisibleAsync(item);
            grid.GridRef.SelectDataItem(item, true);
        }
    }

    /// <summary>
    /// The anchor is the row where the range started. With focus and anchor at 2, two Shift+Down
    /// presses move focus to 4 and select rows 2 to 4; Shift+Up from 2 selects rows 1 and 2.
    /// </summary>
    private async Task NavigateGridWithShift(int direction)
    {
        if (grid?.GridRef == null)
            return;
        if (_anchorRowIndex == -1)
            _anchorRowIndex = Math.Max(_focusedRowIndex, 0);

        var newFocusedIndex = _focusedRowIndex + direction;
        var totalCount = await GetRowCount();
        if (totalCount == 0)
            return;
        _focusedRowIndex = Math.Clamp(newFocusedIndex, 0, totalCount - 1);

        int fromIndex = Math.Min(_anchorRowIndex, _focusedRowIndex);
        int toIndex = Math.Max(_anchorRowIndex, _focusedRowIndex);

        // Clearing and then reselecting the whole range lets a shrinking range drop rows that are
        // no longer inside it.
        grid.GridRef.ClearSelection();

        List<object> itemsToSelect = new();
        for (int i = fromIndex; i <= toIndex; i++)
        {
            var item = await GetItemByIndex(i);
            if (item != null)
                itemsToSelect.Add(item);
        }

        await grid.GridRef.MakeDataItemVisibleAsync(await GetItemByIndex(_focusedRowIndex));
        grid.GridRef.SelectDataItems(itemsToSelect, true);
    }

    /// <summary>
    /// Completes synchronously; it lets range selection treat remote and local sources alike.
    /// </summary>
    private async Task<int> GetRowCount()
    {
        if (DevExtremeDataSource != null)
            return grid.GridRef.GetVisibleRowCount();
        else
            return DataSource?.Count ?? 0;
    }

    /// <summary>
    /// An index outside the local list returns null, and range selection skips such rows.
    /// </summary>
    private async Task<object?> GetItemByIndex(int index)
    {
        if (DevExtremeDataSource != null)
            return grid.GridRef.GetDataItem(index);
        else
            return (DataSource != null && index >= 0 && index < DataSource.Count) ? DataSource[index] : null;
    }

    /// <summary>
    /// Resolves a code, typed or passed through Kod, to a record. This happens only while the popup
    /// is closed and the model has an input code column; blank text or an unknown code leaves the
    /// selection unchanged.
    /// </summary>
    private async Task OnDisplayTextChangedAsync(string text)
    {
        if (isInternalUpdate)
            return;

        if (string.IsNullOrWhiteSpace(text))
            return;

        if (!isDropdownActive && SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) != null)
        {
            var item = CustomTextGetItem != null
                     ? CustomTextGetItem(text)
                     : SelectBoxManager.GetFromInput<TModel>(text);

            if (item == null)
                return;

            var args = new SelectBoxSelectingEventArgs<TModel>(item);
            await Selecting.InvokeAsync(args);
            if (!args.Cancel)
                await SetSelectedItemAsync(item, notifyParent: true);
        }
    }

    private async Task LoadGridData()
    {
        gridLoading = true;
        if(DevExtremeDataSource is null)
        {
            // The full local list is fetched on every load, from CustomDataSource, then
            // SelectBoxManager, and otherwise an empty list.
            var listData = CustomDataSource?.Invoke() ?? SelectBoxManager.GetList<TModel>() ?? new List<TModel>();

            // With no columns or no search text, the whole list is shown unfiltered.
            if (GridColumns == null || string.IsNullOrWhiteSpace(DisplayText))
            {
                DataSource = listData;
                gridLoading = false;
                StateHasChanged();
                return;
            }


            var searchText = DisplayText.Trim();
            // Only properties named by a grid column are searched, hidden columns included.
            var fieldNames = GridColumns.Select(c => c.FieldName).Where(f => !string.IsNullOrWhiteSpace(f)).ToList();

            var properties = typeof(TModel)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => fieldNames.Contains(p.Name))
                .ToList();

            // A row matches when any of those values contains the trimmed text, ignoring case.
            // Non-strings are compared through ToString, so "12" matches 312 and "ab" matches
            // "CABLE".
            DataSource = listData.Where(item =>
            {
                foreach (var prop in properties)
                {
                    var value = prop.GetValue(item);
                    if (value == null)
                        continue;

                    if (value is string str && str.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        return true;

                    if (value is not string && value.ToString()?.Contains(searchText, StringComparison.OrdinalIgnoreCase) == true)
                        return true;
                }

                return false;
            }).ToList();

            gridLoading = false;
            StateHasChanged();
        }
        else if (grid?.GridRef != null)
        {
            // For a remote source, the grid reloads and this waits until its rows have arrived, so
            // callers continue after the data is in place.
            grid.GridRef.Reload();
            await grid.GridRef.WaitForDataLoadAsync();
        }
    }

    private async Task OnDropdownButtonClick(bool loadData = true)
    {
        if (IsReadOnly || TextOnly) return;
        
        // Navigation indexes are reset, so the first arrow press starts at row 0.
        _focusedRowIndex = -1;
        _anchorRowIndex = -1;

        if (DevExtremeDataSource != null)
            DevExtremeDataSource.SelectBox = this;

        await dropdown.ShowAsync();
        isDropdownActive = true;
        IsLoadGridData = true;
        if (!loadData)
            return;

        await ReloadGridAsync();
    }

    private async Task OnRowDoubleClick(GridRowClickEventArgs e)
    {
        // A double click confirms only in single mode; in multi mode, rows are chosen by checkbox.
        if (!IsMultipleSelect)
            await OnOkClicked();
    }
    private async Task OnGridSelectionChanged(IReadOnlyList<object> selection)
    {
        if (IsMultipleSelect)
            selectedItems = selection.Cast<TModel>().ToList();
    }
    private async Task OnOkClicked()
    {
        try
        {
            // The finally block below closes the popup and empties the local rows on every path,
            // including early returns and exceptions.
            if (IsMultipleSelect)
            {
                // Rows without an identity map to -1 and are then dropped, so ids 5, null and 8
                // give [5, 8].
                SelectedValues = selectedItems
                    .Select(x => SelectBoxHelper.GetIdentityColumnValue(x) ?? -1)
                    .Where(x => x != -1)
                    .ToList();

                // Items are re-fetched by id and any that cannot be found are dropped, so
                // SelectedItemsChanged may carry fewer items than SelectedValues.
                if (CustomGetItem != null)
                {
                    selectedItems = new List<TModel>();
                    SelectedValues.ForEach(l =>
                    {
                        var item = CustomGetItem(l);
                        if (item == null)
                            return;
                        selectedItems.Add(item);
                    });
                }
                await SelectedValuesChanged.InvokeAsync(SelectedValues);
                await SelectedItemsChanged.InvokeAsync(selectedItems);

                // The text is written through the field with the flag raised, so it starts no
                // search; it shows the number of chosen ids.
                isInternalUpdate = true;
                displayText = $"{SelectedValues.Count} öğe seçildi";
                await DisplayTextChanged.InvokeAsync(displayText);
                isInternalUpdate = false;
            }
            else
            {
                // If the grid has no selected row, nothing changes, but the popup still closes.
                if (grid?.GridRef?.SelectedDataItem is TModel chosenItem)
                {
                    if (CustomGetItem != null)
                    {
                        // The full record is re-fetched by identity; if CustomGetItem returns
                        // null, the choice is dropped.
                        var id = SelectBoxHelper.GetIdentityColumnValue(chosenItem).GetValueOrDefault();
                        var item = CustomGetItem(id);
                        if (item == null)
                            return;

                        chosenItem = item;
                    }
                    var args = new SelectBoxSelectingEventArgs<TModel>(chosenItem);
                    await Selecting.InvokeAsync(args);

                    if (!args.Cancel)
                    {
                        if (chosenItem == null)
                            await ClearSelectionAsync(notifyParent: true);
                        else
                            await SetSelectedItemAsync(chosenItem, notifyParent: true);
                    }
                }
            }
        }
        finally
        {
            await dropdown.CloseAsync();
            DataSource.Clear();
        }
    }

    private async Task OnCancelClicked()
    {
        await dropdown.CloseAsync();
        DataSource.Clear();
    }

    private async Task SetSelectedItemAsync(TModel item, bool notifyParent)
    {
        try
        {
            // Raised for the whole update, so assigning Kod below goes through its setter without
            // starting a lookup.
            isInternalUpdate = true;

            selectedItem = item;
            var identity = SelectBoxHelper.GetIdentityColumnValue(item);
            if (DisplayTextExpression != null)
                displayText = DisplayTextExpression.Compile()(item);
            else
                displayText = SelectBoxHelper.GetTextColumnValue(item) ?? string.Empty;

            // The code is taken from the item's input column and written back through the Kod
            // property.
            if (SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) != null)
            {
                var inputValue = SelectBoxHelper.GetInputIdentityColumnValue(selectedItem);
                Kod = inputValue.ToString();
            }

            // Marks the shown text as already handled, for both the debounce and DisposeAsync.
            _lastSearchText = DisplayText;

            if (notifyParent)
            {
                // The parent is notified in this order: Value, DisplayText, SelectedItem, then
                // Kod.
                await ValueChanged.InvokeAsync(identity);
                await DisplayTextChanged.InvokeAsync(displayText);
                await SelectedItemChanged.InvokeAsync(item);
                await KodChanged.InvokeAsync(Kod);
            }
            // The field change is reported even when the parent is not notified, so validation
            // re-runs and HandleFieldChanged updates the styling.
            if (CascadedEditContext != null && fieldIdentifier.HasValue)
            {
                CascadedEditContext.NotifyFieldChanged(fieldIdentifier.Value);
            }
        }
        finally
        {
            isInternalUpdate = false;
        }
    }

    private async Task ClearSelectionAsync(bool notifyParent)
    {
        try
        {
            isInternalUpdate = true;
            
            // Multi-mode lists are emptied in place, and the parent then receives the same, now
            // empty, instances.
            selectedItem = default(TModel);
            displayText = string.Empty;

            if (IsMultipleSelect)
            {
                selectedItems.Clear();
                SelectedValues.Clear();
            }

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
            if (CascadedEditContext != null && fieldIdentifier.HasValue)
            {
                CascadedEditContext.NotifyFieldChanged(fieldIdentifier.Value);
            }
        }
        finally
        {
            isInternalUpdate = false;
            // Re-renders in the finally block, so the emptied text shows even if a callback
            // throws.
            StateHasChanged();
        }
    }
    private void HandleFieldChanged(object sender, FieldChangedEventArgs e)
    {
        if (CascadedEditContext == null) return;

        CssClass ??= "";

        // Only changes to this box's own field affect its styling. The invalid class is appended
        // once and removed by replacing the text.
        if (e.FieldIdentifier.Equals(fieldIdentifier) && fieldIdentifier.HasValue)
        {
            var messages = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value);

            if (messages.Any())
            {
                if (!CssClass.Contains("invalid"))
                    CssClass += " invalid";
            }
            else
            {
                if (CssClass.Contains("invalid"))
                    CssClass = CssClass.Replace("invalid", "");
            }
        }
    }

    private void HandleValidationRequest(object sender, ValidationRequestedEventArgs e)
    {
        if (CascadedEditContext == null) return;

        CssClass ??= "";

        // Validating the whole form re-checks this field too, so an untouched box is styled as
        // well.
        if (fieldIdentifier.HasValue)
        {
            var messages = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value);

            if (messages.Any())
            {
                if (!CssClass.Contains("invalid"))
                    CssClass += " invalid";
            }
            else
            {
                if (CssClass.Contains("invalid"))
                    CssClass = CssClass.Replace("invalid", "");
            }
        }
    }
    /// <summary>
    /// Set by OpenAsync while it waits; the popup's Closed handler runs it.
    /// </summary>
    private Action openClosed;
    /// <summary>
    /// Opens the popup and loads rows, then completes with the next item that passes through
    /// SelectedItemChanged. It does this by wrapping that callback; the parent's handler still runs
    /// first, and the wrapper puts the original back after one use. A popup closed without a pick
    /// (cancel, Escape, an outside click, a cancelled Selecting) completes it with null and puts the
    /// original back too; a read-only or text-only box opens nothing and completes with null.
    /// </summary>
    public async Task<TModel> OpenAsync()
    {
        await OnDropdownButtonClick();
        if (!isDropdownActive)
            return null;

        var tcs = new TaskCompletionSource<TModel>();

        var originalCallback = this.SelectedItemChanged;
        this.SelectedItemChanged = EventCallback.Factory.Create<TModel>(this, async (item) =>
        {
            await originalCallback.InvokeAsync(item);

            tcs.TrySetResult(item);

            this.SelectedItemChanged = originalCallback;
        });
        openClosed = () =>
        {
            openClosed = null;
            if (tcs.TrySetResult(null))
                this.SelectedItemChanged = originalCallback;
        };
        return await tcs.Task;
    }
    /// <summary>
    /// Called by ReloadGridAsync and open to outside callers that need the component to re-render.
    /// </summary>
    public void RefreshState() => StateHasChanged();
    /// <summary>
    /// Clears the selection and notifies the parent.
    /// </summary>
    public void Clear() => ClearSelectionAsync(true);
    /// <summary>
    /// -1 means no row is focused yet; both indexes are reset whenever the popup opens.
    /// </summary>
    int _focusedRowIndex = -1;
    int _anchorRowIndex = -1;

    public async ValueTask DisposeAsync()
    {
        // Detaches the form handlers under the same condition used to attach them in
        // OnInitialized.
        if (fieldIdentifier.HasValue && CascadedEditContext != null)
        {
            CascadedEditContext.OnFieldChanged -= HandleFieldChanged;
            CascadedEditContext.OnValidationRequested -= HandleValidationRequest;
        }
        
        if (DevExtremeDataSource != null)
            DevExtremeDataSource.SelectBox = null;

        // In grid mode, text that was typed but never handled is resolved as a code before the
        // editor goes away; text equal to _lastSearchText was already handled.
        if (InGrid && !string.IsNullOrWhiteSpace(displayText) && _lastSearchText != displayText)
            await OnDisplayTextChangedAsync(displayText);
    }
}
