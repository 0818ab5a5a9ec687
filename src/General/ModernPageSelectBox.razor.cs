/*
 * Links a text box, a dropdown grid and a page opened in a tab layout so the user can pick one or
 * several TModel records. Typed text goes one of two ways: it is resolved straight to a record as
 * a code, or, after a 600 ms debounce, it opens the dropdown and filters the grid. Every pick ends
 * in SetSelectedItemAsync or ClearSelectionAsync, whether it comes from the grid, the keyboard,
 * typed text or the opened page. Those two methods are the only places that update selectedItem,
 * the display text and the parent callbacks. They raise isInternalUpdate so that their own text
 * writes do not start a new search. Grid rows come either from an in-memory list filtered by
 * reflection or from a DevExtremeDataSource reloaded through the YGrid reference. With a cascaded
 * EditContext and a For expression, validation results toggle an "invalid" CSS class.
 */
using Client.Components.General.Y_Grid;
using Client.Components.Grid;
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;
using Client.Services;
using Client.Components.Resources;
using QUAVINEXModels.Attributes;

namespace Client.Components.General;

public partial class ModernPageSelectBox<TModel, TPage> : ComponentBase, IAsyncDisposable where TModel : class, QUAVINEXModels.Interfaces.IBYMApiModel, new() where TPage : ComponentBase, ITabLayoutPage
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private TabLayoutManager TabPageManager { get; set; }
    [Inject] private SelectBoxManager SelectBoxManager { get; set; }
    [Inject] private IStringLocalizer<Resource> Localizer { get; set; }

    [Inject] private PermissionManager permissionManager { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private ShortcutManager ShortcutManager { get; set; }
    [Inject] private LoadingManager LoadingManager { get; set; }

    #region ana parametreler

    /// <summary>
    /// The bound record id. OnParametersSetAsync turns 0 into null unless the model's identity
    /// column allows zero. It also fetches the record whenever this id no longer matches
    /// selectedItem.
    /// </summary>
    [Parameter] public int? Value { get; set; }
    [Parameter] public EventCallback<int?> ValueChanged { get; set; }
    private string _kod;
    /// <summary>
    /// Assignments only take effect when TModel has an input identity column; otherwise they are
    /// ignored. A new code is resolved like typed text through OnDisplayTextChangedAsync, whose
    /// task is not awaited because a setter cannot await.
    /// </summary>
    [Parameter]
    public string Kod
    {
        get => _kod;
        set
        {
            if (SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) != null)
            {
                if (_kod == value) return;
                _kod = value;
                OnDisplayTextChangedAsync(value);
                return;
            }
        }
    }
    [Parameter] public EventCallback<string> KodChanged { get; set; }
    /// <summary>
    /// The text box binds this with OnInput mode, so every keystroke arrives here. Null is stored
    /// as an empty string. Outside internal updates, each change starts or restarts the debounced
    /// search.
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

                // Lazım oldu böyle bir zamanda sadece text'i değiştir değer boş diye çekincelimşise textchanged tetikleme
                if (!isInternalUpdate)
                {
                    // Fire-and-forget: a later keystroke cancels this call's pending delay through
                    // debounceTokenSource.
                    _ = DebounceDisplayTextChangedAsync(displayText);
                }
            }
        }
    }

    /// <summary>
    /// Shared by all pending debounce calls. Each new call cancels the previous token, so only the
    /// last text typed within 600 ms goes on to search.
    /// </summary>
    private CancellationTokenSource debounceTokenSource;
    /// <summary>
    /// The last text a search ran for. SetSelectedItemAsync also sets it to the chosen item's text,
    /// so writing that same text back neither reloads the grid nor gets resolved again in
    /// DisposeAsync.
    /// </summary>
    private string _lastSearchText;
    /// <summary>
    /// Example: typing "ab" and then "abc" within 600 ms cancels the first delay, whose
    /// TaskCanceledException is swallowed below, and only "abc" continues.
    /// </summary>
    private async Task DebounceDisplayTextChangedAsync(string value)
    {
        debounceTokenSource?.Cancel();
        debounceTokenSource = new CancellationTokenSource();
        var token = debounceTokenSource.Token;

        try
        {
            await Task.Delay(600, token); // 600ms debounce

            if (token.IsCancellationRequested)
                return;

            // Empty text clears an existing selection and notifies the parent. Execution then
            // falls through to the length check, which returns while the dropdown is closed, since
            // 0 is under 3.
            if (string.IsNullOrEmpty(value))
            {
                if (Value is not null)
                {
                    // komple temizliyosak
                    await ClearSelectionAsync(true);
                }
            }

            // While the dropdown is closed, at least 3 characters are needed before a search.
            // While it is open, any length reloads, so deleting back to "a" still refilters the
            // grid.
            if (!isDropdownActive && value.Length < 3)
                return;

            if (_lastSearchText == value)
                return;

            _lastSearchText = value;

            // Opens the dropdown without loading, because ReloadGridAsync just below performs the
            // single load.
            if (!isDropdownActive)
            {
                await OnDropdownButtonClick(false);
            }

            await ReloadGridAsync();
        }
        catch (TaskCanceledException) { }
    }
    [Parameter] public EventCallback<string> DisplayTextChanged { get; set; }

    /// birden fazla seçim yapıldığı zaman true olacak // işlemler yapıldıktan sonra selectedValues dolu geçecek
    [Parameter] public bool IsMultipleSelect { get; set; }

    /// <summary>
    /// Ids of the multi-selection. OnOkClicked rebuilds the list from selectedItems.
    /// ClearSelectionAsync empties it in place, which affects the same list instance the parent
    /// supplied.
    /// </summary>
    [Parameter] public List<int> SelectedValues { get; set; } = [];
    [Parameter] public EventCallback<List<int>> SelectedValuesChanged { get; set; }

    // kullanıcının da bu değeri bindlemesi için bu değer eklendi
    [Parameter] public EventCallback<TModel> SelectedItemChanged { get; set; }
    [Parameter] public EventCallback<List<TModel>> SelectedItemsChanged { get; set; }
    #endregion
    /// <summary>
    /// Raised before every selection from the grid, the opened page or typed text. Setting Cancel
    /// on the args stops the selection before any state changes.
    /// </summary>
    [Parameter] public EventCallback<SelectBoxSelectingEventArgs<TModel>> Selecting { get; set; }
    [Parameter] public List<GridColumnConfig> GridColumns { get; set; }
    /// <summary>
    /// Two-way bound to the loading panel's visibility. Set to true when a load starts; the
    /// in-memory path of LoadGridData sets it back to false.
    /// </summary>
    public bool gridLoading = true;
    /// <summary>
    /// When set, replaces SelectBoxManager.GetList as the source of in-memory rows.
    /// </summary>
    [Parameter] public Func<List<TModel>> CustomDataSource { get; set; }
    /// <summary>
    /// Used for id lookups. OnOkClicked also uses it to re-fetch the chosen rows by id before
    /// reporting them; a null result falls back to SelectBoxManager only in the load paths.
    /// </summary>
    [Parameter] public Func<int, TModel> CustomGetItem { get; set; }
    /// <summary>
    /// Resolves typed text to a record in place of SelectBoxManager.GetFromInput.
    /// </summary>
    [Parameter] public Func<string, TModel> CustomTextGetItem { get; set; }
    /// <summary>
    /// When set, it is compiled on every selection to produce the display text. Otherwise the
    /// model's text column value is used.
    /// </summary>
    [Parameter] public Expression<Func<TModel, string>> DisplayTextExpression { get; set; }
    /// <summary>
    /// OpenPopupPage appends a selection handler to this list on every call, before its own
    /// early-return checks.
    /// </summary>
    [Parameter] public List<Func<object, Task>> PageFunctions { get; set; } = [];

    [Parameter] public string NullText { get; set; } = "Seçiniz...";
    [Parameter] public string DropdownWidth { get; set; } = "max(40vw, 600px)";
    [Parameter] public string DropdownMaxWidth { get; set; } = "70vw";
    [Parameter] public string DropdownMinWidth { get; set; } = "40vw";
    [Parameter] public string GridHeight { get; set; } = "60vh";
    [Parameter] public string GridMaxHeight { get; set; } = "500px";
    [Parameter] public string GridMinHeight { get; set; } = "300px";
    /// <summary>
    /// When set, the markup passes null for DataSource, so the grid is fed by this source instead.
    /// Reloads then go through the grid reference, and keyboard navigation asks the grid for row
    /// counts and items.
    /// </summary>
    [Parameter] public QuavinexSelectBoxGridDataSource<TModel, TPage>? DevExtremeDataSource { get; set; }

    private bool GridLoadData { get; set; } = true;
    [Parameter] public string HeaderText { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public bool TextOnly { get; set; }
    [Parameter] public bool IsReadOnly { get; set; }
    /// <summary>
    /// When true, text that was typed but not yet resolved gets one more resolution attempt in
    /// DisposeAsync.
    /// </summary>
    [Parameter] public bool InGrid { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> AdditionalAttributes { get; set; }
    /// <summary>
    /// Name/value pairs for the page OpenPopupPage opens. In multi-select mode a "MultipleValues"
    /// entry carrying selectedItems is replaced on each open.
    /// </summary>
    [Parameter] public (string, object)[]? PageParameters { get; set; }
    /// <summary>
    /// Identifies the bound field in the cascaded EditContext. Without it no validation styling is
    /// wired up.
    /// </summary>
    [Parameter] public Expression<Func<int?>> For { get; set; }
    #region parameters
    private GridConfig GridConfig { get; set; } = new GridConfig();
    #endregion
    [CascadingParameter] private EditContext? CascadedEditContext { get; set; }
    /// <summary>
    /// Unique per instance, so the dropdown's PositionTarget selector anchors to this instance's
    /// text box even when several select boxes share a page.
    /// </summary>
    private string textBoxId = $"selectbox_{Guid.NewGuid():N}";
    private DxDropDown dropdown;
    public DxTextBox textBox;
    public YGrid<TModel> grid;
    /// <summary>
    /// Passed to YGrid as LoadData. Set when the dropdown opens or reloads, and cleared by the
    /// dropdown's Closed handler.
    /// </summary>
    public bool IsLoadGridData = false;
    /// <summary>
    /// In-memory rows, used only without a DevExtremeDataSource. Emptied whenever the dropdown is
    /// confirmed or cancelled.
    /// </summary>
    private List<TModel> DataSource = [];
    private List<TModel> selectedItems = [];
    /// <summary>
    /// The committed selection. OnParametersSetAsync compares its id with Value to decide whether
    /// to fetch a record.
    /// </summary>
    private TModel selectedItem;
    /// <summary>
    /// The row staged in single-select mode. OnOkClicked falls back to it when the grid reports no
    /// selected item.
    /// </summary>
    private TModel selectedGridItem;
    /// <summary>
    /// Raised while the component writes its own text, so the DisplayText setter and
    /// OnDisplayTextChangedAsync do not treat that write as user input.
    /// </summary>
    private bool isInternalUpdate = false;
    private bool isDropdownActive = false;
    private string displayText = string.Empty;

    /// <summary>
    /// Opens the dropdown with a load once the text is longer than 3 characters, that is, from the
    /// fourth character on, unless it is already open.
    /// </summary>
    protected async Task TextBoxTextChanged(string text)
    {
        DisplayText = text;

        if (text.Length > 3 && !isDropdownActive)
        {
            await OnDropdownButtonClick(true);
        }
    }

    /// <summary>
    /// Opens TPage in the active tab layout. Beforehand it registers PopupItemSelectedList
    /// (multi-select) or PopupItemSelected (single) in PageFunctions. It returns early when the box
    /// is read-only or when there is no layout or active page.
    /// </summary>
    public virtual async Task OpenPopupPage()
    {
        if (IsReadOnly)
            return;

        if (IsMultipleSelect)
        {
            PageFunctions.Add(PopupItemSelectedList);
        }
        else
        {
            PageFunctions.Add(PopupItemSelected<object>);
        }

        var layout = TabPageManager.GetTabLayout();
        if (layout is null)
            return;

        ITabLayoutPage currentPage = layout.GetActivePage();
        if (currentPage is null)
            return;

        // Multi-select passes the current selectedItems so the page can start from them. Any
        // earlier "MultipleValues" entry is dropped, so the pair appears only once.
        if (IsMultipleSelect)
        {
            if (PageParameters == null)
            {
                PageParameters = [("MultipleValues", selectedItems)];
            }
            else
            {
                // önceki seçimleri çıkarıp güncel seçimleri ekle
                PageParameters = [.. PageParameters.Where(l => l.Item1 != "MultipleValues"), ("MultipleValues", selectedItems)];
            }
        }

        // Closes the dropdown before the page opens; a waiting OpenAsync then completes with the
        // page's pick.
        openClosed = null;
        await dropdown?.CloseAsync();

        if (PageParameters != null)
        {
            await layout.OpenPage<TPage>(currentPage, true, PageParameters);
        }
        else
        {
            await layout.OpenPage<TPage>(currentPage, true);
        }
    }

    /// <summary>
    /// Acts only on a List&lt;TModel&gt; in multi-select mode. The list replaces selectedItems and
    /// is committed through OnOkClicked, just as if it were confirmed in the grid.
    /// </summary>
    public async Task PopupItemSelectedList(object data)
    {
        if (IsMultipleSelect && data is List<TModel> items)
        {
            selectedItems.Clear();
            selectedItems = items;
            await OnOkClicked();
        }
    }

    /// <summary>
    /// Accepts any value but acts only on a TModel. Once Selecting approves it, the item is
    /// committed with parent notification.
    /// </summary>
    public async Task PopupItemSelected<TData>(TData data)
    {
        if (data is not TModel tempSelected)
            return;

        SelectBoxSelectingEventArgs<TModel> args = new SelectBoxSelectingEventArgs<TModel>(tempSelected);

        await Selecting.InvokeAsync(args);

        if (args.Cancel)
            return;

        await SetSelectedItemAsync(tempSelected, true);
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        // Appends " w-100" once, for full width. A class that already contains it is left
        // unchanged.
        CssClass ??= "";
        if (CssClass.Contains("w-100") is false)
        {
            CssClass += " w-100";
        }

        // Validation hooks are attached only when both For and an EditContext exist. DisposeAsync
        // detaches them under the matching condition.
        if (For != null && CascadedEditContext != null)
        {
            fieldIdentifier = FieldIdentifier.Create(For);
            CascadedEditContext.OnFieldChanged += HandleFieldChanged;
            CascadedEditContext.OnValidationRequested += HandleValidationRequest;
        }
        if (Value is not null && Value != 0)
        {
            // Its task is not awaited.
            LoadInitialValueAsync();
        }

        // Built once from IsMultipleSelect as it stands at initialization, so later changes to
        // that parameter do not reconfigure selection.
        GridConfig = new GridConfig
        {
            EditMode = Y_Grid.GridEditMode.None,
            EnablePaging = true,
            ShowSelectionColumn = IsMultipleSelect,
            SelectionMode = IsMultipleSelect ? Y_Grid.GridSelectionMode.Multiple : Y_Grid.GridSelectionMode.Single,
            // Çoklu seçimde tüm satırları seçme çünkü tüm reponlarında custom select item vb doğru çalışmıyor. Yani tüm gridlerde çoklu select çalışmıyor bu işi götür.
            AllowSelectRowByClick = !IsMultipleSelect,
            ShowCommandColumn = false
        };
    }
    /// <summary>
    /// With a DevExtremeDataSource and a rendered grid, it marks loading and re-renders so YGrid
    /// receives LoadData = true, then asks the grid to reload. Otherwise it rebuilds the in-memory
    /// DataSource.
    /// </summary>
    private async Task ReloadGridAsync()
    {
        if (DevExtremeDataSource is not null && grid?.GridRef is not null)
        {
            gridLoading = true;
            IsLoadGridData = true;
            RefreshState();
            grid.GridRef.Reload();

        }
        else
        {
            await LoadGridData();
        }
    }
    /// <summary>
    /// Refocuses the text box after every render while the dropdown is open, so typing and arrow
    /// keys keep reaching OnKeyUp.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (isDropdownActive && textBox is not null)
        {
            await textBox.FocusAsync();
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    /// <summary>
    /// The Value seen on the previous parameter pass. It lets a change to null clear the selection
    /// once instead of on every pass.
    /// </summary>
    private int? _previousValue;
    protected override async Task OnParametersSetAsync()
    {
        // For models whose identity column disallows zero, 0 means no selection.
        if (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)) && Value is 0)
            Value = null;

        bool valueChanged = _previousValue != Value;

        // Example: the parent changes Value from 5 to 7. Record 7 is loaded and shown without
        // notifying the parent back, since the parent caused the change; with no record 7 the box
        // is emptied.
        if (Value.HasValue && (selectedItem == null || SelectBoxHelper.GetIdentityColumnValue(selectedItem) != Value))
        {
            await LoadValueAsync((int)Value);
        }
        else if (valueChanged && Value is null)
        {
            await ClearSelectionAsync(false);
        }

        _previousValue = Value;


        // Columns are built only when none were supplied, from SelectBoxColumnAttribute on
        // TModel's properties in the order returned. The index gives each column its position.
        // Columns marked not visible are still added, but hidden.
        if (GridColumns == null)
        {
            GridColumns = [];

            List<(string fieldName, SelectBoxColumnAttribute attribute)> columns = SelectBoxHelper.GetColumns(typeof(TModel));
            var index = 0;
            GridColumnsBuilder builder = new();
            columns.ForEach(l =>
            {
                var column = builder.AddReadOnlyColumn(l.attribute.caption, l.fieldName, index++).MinWidth(l.attribute.minWidth).Width(l.attribute.width);

                if (l.attribute.visable is false)
                {
                    column.Hidden();
                }

                GridColumns.Add(column);
            }
            );
        }

        await base.OnParametersSetAsync();
    }
    /// <summary>
    /// Fetches through CustomGetItem, falling back to SelectBoxManager when that is absent or
    /// returns null. The item is set without value or text callbacks and then reported only through
    /// SelectedItemChanged. Any exception is written to the console and swallowed.
    /// </summary>
    private async Task LoadInitialValueAsync()
    {
        try
        {
            TModel? item = CustomGetItem?.Invoke((int)Value) ?? SelectBoxManager.Get<TModel>((int)Value);
            if (item is not null)
            {
                await SetSelectedItemAsync(item, false);
                await SelectedItemChanged.InvokeAsync(item);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading initial value: {ex.Message}");
        }
    }

    /// <summary>
    /// Same lookup as LoadInitialValueAsync, but exceptions propagate. isInternalUpdate stays
    /// raised for the whole call and is always lowered in finally. An id with no record empties
    /// the box without notifying the parent.
    /// </summary>
    private async Task LoadValueAsync(int value)
    {
        try
        {
            isInternalUpdate = true;
            TModel? item = CustomGetItem?.Invoke(value) ?? SelectBoxManager.Get<TModel>(value);

            if (item is not null)
            {
                await SetSelectedItemAsync(item, false);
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

    private async Task OnKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter" || e.Key == "NumpadEnter")
        {
            debounceTokenSource?.Cancel(); // Cancel pending debounce to prevent double-trigger
            // Enter confirms the grid selection while the dropdown is open. Otherwise it resolves
            // the typed text directly as a code.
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
            // Arrow keys first open the dropdown. Once it is open, Shift plus an arrow extends a
            // range in multi-select mode, and a plain arrow moves a single-row cursor and forgets
            // the anchor.
            if (!isDropdownActive)
            {
                await OnDropdownButtonClick(true);
            }
            else if (e.ShiftKey && IsMultipleSelect)
            {
                // SHIFT + Ok (Range Selection)
                await NavigateGridWithShift(e.Key == "ArrowDown" ? 1 : -1);
            }
            else
            {
                // Normal Ok (Single Select or Focus Move)
                _anchorRowIndex = -1;
                await NavigateGrid(e.Key == "ArrowDown" ? 1 : -1);
            }
        }
        else if (e.Key == "Escape" && isDropdownActive)
        {
            await OnCancelClicked();
        }
    }
    /// <summary>
    /// The keyboard cursor as a row index, with -1 meaning no row yet, so the first ArrowDown or
    /// ArrowUp clamps to row 0. OnDropdownButtonClick resets it.
    /// </summary>
    private int _focusedRowIndex = -1;
    /// <summary>
    /// The row where a Shift range began; -1 until Shift navigation starts.
    /// </summary>
    private int _anchorRowIndex = -1;

    /// <summary>
    /// Moves the cursor one row, selects that row and scrolls it into view. The index is clamped,
    /// so ArrowDown on the last of 10 rows stays at index 9.
    /// </summary>
    private async Task NavigateGrid(int direction)
    {
        // Navigate through the grid rows
        if (grid?.GridRef == null) return;

        // DevExtreme datasource kullanılıyorsa
        if (DevExtremeDataSource != null)
        {
            var totalItems = grid.GridRef.GetVisibleRowCount();
            if (totalItems == 0) return;

            _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, totalItems - 1);

            var item = grid.GridRef.GetDataItem(_focusedRowIndex);
            if (item != null)
            {
                // Clears the previous selection first, so only the cursor row stays selected.
                grid.GridRef.DeselectDataItems(grid.GridRef.SelectedDataItems);
                await grid.GridRef.MakeDataItemVisibleAsync(item);
                grid.GridRef.SelectDataItem(item, true);
            }
        }
        else if (DataSource != null && DataSource.Count > 0)
        {
            // Indexes DataSource directly, so the cursor follows list order.
            var totalItems = DataSource.Count;
            if (totalItems == 0) return;

            _focusedRowIndex = Math.Clamp(_focusedRowIndex + direction, 0, totalItems - 1);

            var item = DataSource[_focusedRowIndex];

            await grid.GridRef.MakeDataItemVisibleAsync(item);
            grid.GridRef.SelectDataItem(item, true); // Single selection
        }
    }
    /// <summary>
    /// Selects the contiguous rows between anchor and cursor. Example: the cursor sits on row 2 and
    /// the anchor becomes 2. Two Shift+Down presses select rows 2..3, then 2..4. Three Shift+Up
    /// presses from row 4 give 2..3, 2..2, then 1..2.
    /// </summary>
    private async Task NavigateGridWithShift(int direction)
    {
        if (grid?.GridRef == null) return;

        // 1. Anchor Set Et
        if (_anchorRowIndex == -1)
        {
            // Uses the current cursor, or row 0 when no row is focused yet.
            _anchorRowIndex = Math.Max(_focusedRowIndex, 0);
        }

        // 2. Yeni Focus Index Hesapla
        int nextFocusIndex = _focusedRowIndex + direction;

        // Sınırları kontrol et (GetRowCount ile uyumlu)
        int total = await GetRowCount();
        if (total == 0) return;

        // Clamp focused index
        _focusedRowIndex = Math.Clamp(nextFocusIndex, 0, total - 1);

        // 3. Seçilecek Aralığı Hesapla
        int start = Math.Min(_anchorRowIndex, _focusedRowIndex);
        int end = Math.Max(_anchorRowIndex, _focusedRowIndex);

        // 4. Seçimi Yeniden Oluştur (Clear & Re-select)
        grid.GridRef.ClearSelection();

        var itemsToSelect = new List<object>();
        for (int i = start; i <= end; i++)
        {
            var item = await GetItemByIndex(i);
            if (item != null) itemsToSelect.Add(item);
        }

        // Odaklanan öğeyi görünür kıl
        var focusedItem = await GetItemByIndex(_focusedRowIndex);
        await grid.GridRef.MakeDataItemVisibleAsync(focusedItem);

        // Seçili öğeleri işaretle
        grid.GridRef.SelectDataItems(itemsToSelect, true);
    }
    /// <summary>
    /// With a DevExtremeDataSource, counts the grid's visible rows; otherwise counts DataSource,
    /// and a null list counts as 0.
    /// </summary>
    private async Task<int> GetRowCount()
    {
        if (DevExtremeDataSource != null)
            return grid.GridRef.GetVisibleRowCount();
        return DataSource?.Count ?? 0;
    }

    /// <summary>
    /// Returns null for an out-of-range index into DataSource; with a DevExtremeDataSource the grid
    /// itself is asked.
    /// </summary>
    private async Task<object> GetItemByIndex(int index)
    {
        if (DevExtremeDataSource != null)
            return grid.GridRef.GetDataItem(index);

        if (DataSource != null && index >= 0 && index < DataSource.Count)
            return DataSource[index];

        return null;
    }

    /// <summary>
    /// Resolves typed text straight to a single record, only while the dropdown is closed and
    /// TModel has an input identity column. Blank text, an internal update or no match leaves the
    /// current selection untouched. A match passes through Selecting and is committed with parent
    /// notification.
    /// </summary>
    private async Task OnDisplayTextChangedAsync(string text)
    {
        // Eğer internal update ise 
        if (isInternalUpdate)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        // Dropdown açık değilken ve text wrrite true ise
        if (isDropdownActive is false && SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) is not null)
        {
            TModel? item = null;
            if (CustomTextGetItem is not null)
            {
                item = CustomTextGetItem(text);
            }
            else
            {
                item = SelectBoxManager.GetFromInput<TModel>(text);
            }

            if (item is null)
            {
                return;
            }

            SelectBoxSelectingEventArgs<TModel> args = new SelectBoxSelectingEventArgs<TModel>(item);

            await Selecting.InvokeAsync(args);

            if (args.Cancel)
            {
                return;
            }

            await SetSelectedItemAsync(item, true);
        }
    }

    private async Task LoadGridData()
    {
        gridLoading = true;

        // Özel datasource - DevExtreme datasource yoksa
        if (DevExtremeDataSource is null)
        {
            // Source order: CustomDataSource first, then SelectBoxManager's list, then an empty
            // list.
            List<TModel> sourceData = CustomDataSource?.Invoke() ?? SelectBoxManager.GetList<TModel>() ?? [];

            // Without columns or search text, all rows are shown unfiltered.
            if (GridColumns == null || string.IsNullOrWhiteSpace(DisplayText))
            {
                DataSource = sourceData;
            }
            else
            {
                string searchText = DisplayText.Trim();
                // Only public properties named by grid columns are searched, hidden columns
                // included. A row matches when any of them contains the trimmed text, ignoring
                // case.
                List<string> fieldNames = [.. GridColumns.Select(c => c.FieldName).Where(f => !string.IsNullOrWhiteSpace(f))];
                var properties = typeof(TModel).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                                               .Where(p => fieldNames.Contains(p.Name)).ToList();

                DataSource = [.. sourceData.Where(item =>
                {
                    foreach (var prop in properties)
                    {
                        object val = prop.GetValue(item);
                        if (val == null) continue;

                        if (val is string str && str.Contains(searchText, StringComparison.OrdinalIgnoreCase)) return true;
                        // Non-string values are compared through ToString, so "12" matches an int
                        // 312.
                        if (val is not string && val.ToString()?.Contains(searchText, StringComparison.OrdinalIgnoreCase) == true) return true;
                    }
                    return false;
                })];
            }

            gridLoading = false;
            // An explicit re-render is needed because the debounce path reaches here outside an
            // event handler, where Blazor does not re-render on its own.
            StateHasChanged();
        }
        else if (grid?.GridRef != null)
        {
            // DevExtreme datasource kullanılıyorsa - reload
            grid.GridRef.Reload();
            // Waits until the grid has finished loading, so the caller resumes after the rows are
            // present.
            await grid.GridRef.WaitForDataLoadAsync();
        }
    }

    /// <summary>
    /// Ignored when read-only or text-only. Resets the keyboard cursor and Shift anchor, then gives
    /// this instance to the DevExtremeDataSource; DisposeAsync clears that reference.
    /// </summary>
    private async Task OnDropdownButtonClick(bool loadData = true)
    {
        if (IsReadOnly || TextOnly)
            return;

        _focusedRowIndex = -1;
        _anchorRowIndex = -1;

        if (DevExtremeDataSource is not null)
        {
            DevExtremeDataSource.SelectBox = this;
        }

        await dropdown.ShowAsync();
        // Set here as well as in the Shown handler, so the flag is already true when ShowAsync
        // returns.
        isDropdownActive = true;

        // With loadData false, a caller that reloads right afterwards (the debounce path) avoids a
        // double load.
        IsLoadGridData = true;

        if (loadData is false)
            return;

        await ReloadGridAsync();
    }

    /// <summary>
    /// In single-select mode a double-click confirms the row immediately.
    /// </summary>
    private async Task OnRowDoubleClick(GridRowClickEventArgs e)
    {
        if (IsMultipleSelect is false)
        {
            await OnOkClicked();
        }
    }

    /// <summary>
    /// Only stages the selection. Nothing is committed until OnOkClicked.
    /// </summary>
    private async Task OnGridSelectionChanged(IReadOnlyList<object> selection)
    {
        if (IsMultipleSelect)
        {
            selectedItems = [.. selection.Cast<TModel>()];
        }
        else
        {
            selectedGridItem = selection.OfType<TModel>().FirstOrDefault();
        }
    }

    private async Task OnOkClicked()
    {
        try
        {
            if (IsMultipleSelect)
            {
                // Items without an identity value map to -1 and are dropped. Example: rows with
                // ids 4, none and 9 give [4, 9].
                SelectedValues = [.. selectedItems.Select(x => SelectBoxHelper.GetIdentityColumnValue(x) ?? -1).Where(x => x != -1)];

                // seçilen itemlardan itemları geri doldurma
                if (CustomGetItem is not null)
                {
                    selectedItems = [];
                    SelectedValues.ForEach(l =>
                    {
                        TModel? item = CustomGetItem(l);
                        if (item is null)
                            return;

                        selectedItems.Add(item);
                    }
                    );
                }

                await SelectedValuesChanged.InvokeAsync(SelectedValues);
                await SelectedItemsChanged.InvokeAsync(selectedItems);

                isInternalUpdate = true;
                // The count summary is written to the field directly, not through the DisplayText
                // setter, so it starts no search.
                displayText = $"{SelectedValues.Count} öğe seçildi";
                await DisplayTextChanged.InvokeAsync(displayText);
                isInternalUpdate = false;
            }
            else
            {
                // Takes the grid's selected item first, then the staged selectedGridItem, then the
                // focused row.
                var item = grid?.GridRef?.SelectedDataItem as TModel ?? selectedGridItem ?? grid?.GetFocusedDataItem() as TModel;

                if (item is null)
                    return;

                if (CustomGetItem is not null)
                {
                    // A missing id becomes 0 for the lookup. A null result aborts the
                    // confirmation, and the finally block still closes the dropdown.
                    var id = SelectBoxHelper.GetIdentityColumnValue(item) ?? 0;
                    TModel? fetchedItem = CustomGetItem(id);
                    if (fetchedItem is null)
                        return;

                    item = fetchedItem;
                }

                var args = new SelectBoxSelectingEventArgs<TModel>(item);

                await Selecting.InvokeAsync(args);

                if (args.Cancel)
                {
                    return;
                }
                if (item is not null)
                {
                    await SetSelectedItemAsync(item, notifyParent: true);
                }
                else
                {
                    await ClearSelectionAsync(true);
                }
            }
        }
        finally
        {
            // Runs on every exit, including early returns and a cancelled Selecting, so the
            // dropdown closes and the in-memory rows are dropped.
            await dropdown.CloseAsync();
            DataSource.Clear();
        }
    }

    /// <summary>
    /// Closes the dropdown without changing the committed selection.
    /// </summary>
    private async Task OnCancelClicked()
    {
        await dropdown.CloseAsync();
        DataSource.Clear();
    }

    /// <summary>
    /// The single commit point for a record. It stores the item and derives the display text,
    /// recording it as the last search text so the text change starts no search. When asked, it
    /// notifies the parent of id, text and item in that order. Finally it tells the EditContext the
    /// field changed, which reaches HandleFieldChanged.
    /// </summary>
    private async Task SetSelectedItemAsync(TModel item, bool notifyParent)
    {
        try
        {
            isInternalUpdate = true;
            selectedItem = item;

            var id = SelectBoxHelper.GetIdentityColumnValue(item);

            if (DisplayTextExpression != null)
            {
                // Compiled again on every selection.
                displayText = DisplayTextExpression.Compile().Invoke(item);
            }
            else
            {
                displayText = SelectBoxHelper.GetTextColumnValue(item) ?? string.Empty;
            }

            _lastSearchText = DisplayText;

            if (notifyParent)
            {
                await ValueChanged.InvokeAsync(id);
                await DisplayTextChanged.InvokeAsync(displayText);
                await SelectedItemChanged.InvokeAsync(item);
            }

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

    /// <summary>
    /// Counterpart of SetSelectedItemAsync for no selection. It empties the item and text, and in
    /// multi-select empties both lists in place. When asked, it notifies the parent with nulls and
    /// the emptied lists, then updates the EditContext. It re-renders in finally because the
    /// debounce task can call it.
    /// </summary>
    private async Task ClearSelectionAsync(bool notifyParent)
    {
        try
        {
            isInternalUpdate = true;
            selectedItem = null;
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

            StateHasChanged();
        }
    }

    /// <summary>
    /// Reacts only to this component's own field. It adds " invalid" when the EditContext holds
    /// messages for that field and removes "invalid" otherwise. Example: " w-100 invalid" becomes "
    /// w-100 " once the error is fixed.
    /// </summary>
    private void HandleFieldChanged(object? sender, FieldChangedEventArgs e)
    {
        if (CascadedEditContext == null) return;

        CssClass ??= "";

        if (e.FieldIdentifier.Equals(fieldIdentifier) && fieldIdentifier.HasValue)
        {
            var validationMessages = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value);
            bool hasError = validationMessages.Any();

            if (hasError)
            {
                // Hata varsa — invalid ekle          
                if (!CssClass.Contains("invalid"))
                {
                    CssClass += " invalid";
                }
            }
            else
            {
                // Hata yoksa — invalid sil
                if (CssClass.Contains("invalid"))
                {
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
    }

    /// <summary>
    /// Runs the same class toggle on a form-wide validation request, so the style also appears on a
    /// field the user never touched.
    /// </summary>
    private void HandleValidationRequest(object? sender, ValidationRequestedEventArgs e)
    {
        if (CascadedEditContext == null) return;

        CssClass ??= "";

        if (fieldIdentifier.HasValue)
        {
            var validationMessages = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value);

            bool hasError = validationMessages.Any();

            if (hasError)
            {
                if (!CssClass.Contains("invalid"))
                {
                    CssClass += " invalid";
                }
            }
            else
            {
                if (CssClass.Contains("invalid"))
                {
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
    }

    /// <summary>
    /// Set by OpenAsync while it waits; the dropdown's Closed handler runs it.
    /// </summary>
    private Action openClosed;

    /// <summary>
    /// Lets code await a pick. It opens the dropdown and wraps SelectedItemChanged so the next
    /// invocation calls the original callback, completes the returned task and restores the
    /// original. Any path that invokes it completes the task, including ClearSelectionAsync, which
    /// yields null. Closing the dropdown without a pick (cancel, Escape, an outside click, a
    /// cancelled Selecting, OK with no row) also yields null and restores the original, except
    /// through the add button, whose page's pick completes the task; a read-only or text-only box
    /// opens nothing and yields null.
    /// </summary>
    public async Task<TModel> OpenAsync()
    {
        await OnDropdownButtonClick(true);
        if (!isDropdownActive)
            return null;

        var tcs = new TaskCompletionSource<TModel>();

        // Geçici olarak SelectedItemChanged'i override et
        var originalCallback = SelectedItemChanged;

        SelectedItemChanged = EventCallback.Factory.Create<TModel>(this, async (item) =>
        {
            // Orijinal callback'i de çağır
            await originalCallback.InvokeAsync(item);

            tcs.TrySetResult(item);

            // Callback'i geri al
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
    /// Public so that other objects holding this instance can request a re-render.
    /// </summary>
    public void RefreshState() => StateHasChanged();
    private FieldIdentifier? fieldIdentifier;

    /// <summary>
    /// Clears with parent notification; the returned task is discarded.
    /// </summary>
    public void Clear() => ClearSelectionAsync(true);

    /// <summary>
    /// Detaches the EditContext handlers under the same condition they were attached and drops the
    /// data source's reference to this component.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (fieldIdentifier.HasValue && CascadedEditContext != null)
        {
            CascadedEditContext.OnFieldChanged -= HandleFieldChanged;
            CascadedEditContext.OnValidationRequested -= HandleValidationRequest;
        }

        // Gerekli event'ları çıkarmaya çalışıyorum.
        if (DevExtremeDataSource is not null)
        {
            DevExtremeDataSource.SelectBox = null;
        }


        // Inside a grid cell, text that differs from the last searched or selected text is
        // resolved once more before the component goes away.
        if (InGrid is true && string.IsNullOrWhiteSpace(displayText) is false && _lastSearchText != displayText)
        {
            await OnDisplayTextChangedAsync(displayText);
        }
    }
}
