// Stands in for DevExpress Blazor: DxGrid, a table bound to Data with sorting, filter row, paging, selection, inline editing and xlsx export.
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MiniExcelLibs;

namespace DevExpress.Blazor;

public class DxGrid : ComponentBase, IGrid
{
    [Parameter] public object Data { get; set; }
    [Parameter] public RenderFragment Columns { get; set; }
    [Parameter] public GridEditMode EditMode { get; set; }
    /// <summary>
    /// EditOnKeyPress, AutoCollapseDetailRow and EnterKeyDirection are accepted but never read in
    /// this stub; in DevExpress, EditOnKeyPress starts editing when a key is typed in a focused
    /// cell.
    /// </summary>
    [Parameter] public bool EditOnKeyPress { get; set; }
    [Parameter] public bool AutoCollapseDetailRow { get; set; }
    [Parameter] public GridEnterKeyDirection EnterKeyDirection { get; set; }
    [Parameter] public bool TextWrapEnabled { get; set; } = true;
    [Parameter] public bool PagerVisible { get; set; } = true;
    [Parameter] public bool AllowSort { get; set; } = true;
    [Parameter] public bool PageSizeSelectorVisible { get; set; }
    [Parameter] public bool VirtualScrollingEnabled { get; set; }
    [Parameter] public bool AllowSelectRowByClick { get; set; }
    [Parameter] public bool FocusedRowEnabled { get; set; }
    [Parameter] public bool ShowFilterRow { get; set; }
    [Parameter] public bool ValidationEnabled { get; set; }
    /// <summary>
    /// ColumnResizeMode is never read, so columns here cannot be resized by dragging their borders
    /// as they can in DevExpress.
    /// </summary>
    [Parameter] public GridColumnResizeMode ColumnResizeMode { get; set; }
    [Parameter] public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Multiple;
    [Parameter] public GridDetailRowDisplayMode DetailRowDisplayMode { get; set; }
    [Parameter] public GridFooterDisplayMode FooterDisplayMode { get; set; }
    [Parameter] public GridEditNewRowPosition EditNewRowPosition { get; set; }
    [Parameter] public Action<GridCustomizeElementEventArgs> CustomizeElement { get; set; }
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> RowClick { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> RowDoubleClick { get; set; }
    [Parameter] public RenderFragment<GridDetailRowTemplateContext> DetailRowTemplate { get; set; }
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext> DataColumnCellDisplayTemplate { get; set; }
    [Parameter] public IReadOnlyList<object> SelectedDataItems { get => _selected; set => _selected = value?.ToList() ?? new(); }
    [Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }
    [Parameter] public object SelectedDataItem { get => _selected.LastOrDefault(); set => _selected = value == null ? new() : new() { value }; }
    [Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }
    [Inject] IJSRuntime DxGridJS { get; set; }

    /// <summary>Rows per page; 0 shows all rows.</summary>
    protected int PageSize { get; set; } = 10;
    readonly List<DxGridColumn> _columns = new();
    readonly Dictionary<DxGridDataColumn, object> _filters = new();
    List<object> _rows = new(), _view = new(), _selected = new();
    int _base, _total, _page, _updating;
    Type _itemType;
    object _loadedData, _focused, _editItem, _editModel;
    bool _editNew;
    string _editField;
    ElementReference _editCell;
    EditContext _editContext;
    Task _loadTask = Task.CompletedTask;
    CancellationTokenSource _cts;
    static readonly IComparer<object> ValueComparer = Comparer<object>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1
        : a is IComparable c && a.GetType() == b.GetType() ? c.CompareTo(b) : string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));

    /// <summary>
    /// With VirtualScrollingEnabled this stub turns paging off and renders every row in one table,
    /// whereas DevExpress renders only the rows in view as the user scrolls.
    /// </summary>
    bool Paged => PageSize > 0 && !VirtualScrollingEnabled;
    bool Remote => Data is IGridRemoteSource;

    protected override void OnParametersSet()
    {
        if (!ReferenceEquals(Data, _loadedData)) Reload();
    }

    protected override bool ShouldRender() => _updating == 0;

    internal void AddColumn(DxGridColumn column) { _columns.Add(column); Refresh(); }
    internal void RemoveColumn(DxGridColumn column) { _columns.Remove(column); if (column is DxGridDataColumn d) _filters.Remove(d); Refresh(); }
    internal void Refresh() => _ = InvokeAsync(StateHasChanged);
    internal object GetFilter(DxGridDataColumn column) => _filters.GetValueOrDefault(column);
    internal void SetFilter(DxGridDataColumn column, object value) { _filters[column] = value; SetPage(0); }

    // ---- data ----
    public void Reload()
    {
        _loadedData = Data;
        if (Remote) { _page = 0; _loadTask = LoadRemoteAsync(); } else ReadLocal();
        Refresh();
    }

    public Task WaitForDataLoadAsync() => _loadTask;

    void ReadLocal()
    {
        _base = 0;
        if (Data is DataTable table) { _rows = table.Rows.Cast<object>().ToList(); _itemType = typeof(DataRow); }
        else if (Data is IEnumerable e and not string)
        {
            _rows = e.Cast<object>().ToList();
            var t = Data.GetType().GetInterfaces().Append(Data.GetType())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            _itemType = t != null && t != typeof(object) ? t : _rows.FirstOrDefault()?.GetType();
        }
        else _rows = new();
        BuildView();
    }

    async Task LoadRemoteAsync()
    {
        _cts?.Cancel();
        var cts = _cts = new CancellationTokenSource();
        var source = (IGridRemoteSource)Data;
        try
        {
            int skip = Paged ? _page * PageSize : 0;
            var (rows, total) = await source.LoadAsync(skip, Paged ? PageSize : 0, cts.Token);
            if (cts.IsCancellationRequested) return;
            (_rows, _base, _total, _itemType) = (rows, skip, total, source.ItemType);
            BuildView();
        }
        catch (OperationCanceledException) { }
        finally { Refresh(); }
    }

    void BuildView()
    {
        IEnumerable<object> rows = _rows;
        foreach (var (column, filter) in _filters)
            if (filter != null && filter is not "") rows = rows.Where(r => Matches(column, r, filter));
        IOrderedEnumerable<object> sorted = null;
        foreach (var c in _columns.OfType<DxGridDataColumn>().Where(c => c.CurrentSort != GridColumnSortOrder.None && c.FieldName != null).OrderBy(c => c.CurrentSortIndex))
        {
            Func<object, object> key = r => GetValue(r, c.FieldName);
            bool desc = c.CurrentSort == GridColumnSortOrder.Descending;
            sorted = sorted == null ? (desc ? rows.OrderByDescending(key, ValueComparer) : rows.OrderBy(key, ValueComparer))
                : desc ? sorted.ThenByDescending(key, ValueComparer) : sorted.ThenBy(key, ValueComparer);
        }
        _view = (sorted ?? rows).ToList();
        if (!Remote && Paged && _page * PageSize >= _view.Count) _page = Math.Max(0, (_view.Count - 1) / PageSize);
    }

    static bool Matches(DxGridDataColumn column, object row, object filter)
    {
        var value = GetValue(row, column.FieldName);
        return filter is string s ? Format(value, column.DisplayFormat).Contains(s, StringComparison.CurrentCultureIgnoreCase)
            : string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(filter, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
    }

    static PropertyInfo Prop(Type type, string name) => type.GetProperty(name) ?? type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

    /// <summary>Reads a field ("a" or dotted "a.b") of a row: a DataRow column, a dictionary key or a property path.</summary>
    static object GetValue(object item, string field)
    {
        if (item == null || string.IsNullOrEmpty(field)) return null;
        if (item is DataRow row) return row.Table.Columns.Contains(field) && row[field] != DBNull.Value ? row[field] : null;
        foreach (var part in field.Split('.'))
        {
            if (item == null) return null;
            if (item is IDictionary<string, object> d) { d.TryGetValue(part, out item); continue; }
            item = Prop(item.GetType(), part)?.GetValue(item);
        }
        return item;
    }

    static void SetValue(object item, string field, string text)
    {
        try
        {
            if (item is DataRow row)
            {
                var c = row.Table.Columns[field];
                if (c != null) row[c] = string.IsNullOrEmpty(text) ? DBNull.Value : Convert.ChangeType(text, c.DataType, CultureInfo.CurrentCulture);
                return;
            }
            int dot = field.LastIndexOf('.');
            var target = dot < 0 ? item : GetValue(item, field[..dot]);
            var p = target == null ? null : Prop(target.GetType(), field[(dot + 1)..]);
            if (p?.CanWrite != true) return;
            var t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            p.SetValue(target, string.IsNullOrEmpty(text) && (t != p.PropertyType || !t.IsValueType) ? null
                : t.IsEnum ? Enum.Parse(t, text) : Convert.ChangeType(text, t, CultureInfo.CurrentCulture));
        }
        catch (FormatException) { }
    }

    static string Format(object value, string format)
    {
        if (value == null) return "";
        if (!string.IsNullOrEmpty(format))
            try { return format.Contains('{') ? string.Format(CultureInfo.CurrentCulture, format, value) : value is IFormattable f ? f.ToString(format, CultureInfo.CurrentCulture) : value.ToString(); }
            catch (FormatException) { }
        return Convert.ToString(value, CultureInfo.CurrentCulture);
    }

    Type FieldType(string field)
    {
        if (string.IsNullOrEmpty(field)) return null;
        Type t = _itemType;
        if (t == typeof(DataRow)) t = (Data as DataTable)?.Columns[field]?.DataType;
        else foreach (var part in field.Split('.')) t = t == null ? null : Prop(t, part)?.PropertyType;
        t ??= GetValue(_view.FirstOrDefault(), field)?.GetType();
        return t == null ? null : Nullable.GetUnderlyingType(t) ?? t;
    }

    /// <summary>"dxbl-align-right", "-center" or "-left": the column's TextAlignment, with Auto right-aligning numbers.</summary>
    protected string GetTextAlignmentCssClass(IGridDataColumn column)
    {
        var a = column.TextAlignment;
        if (a == GridTextAlignment.Auto)
            a = FieldType(column.FieldName) is { IsEnum: false } t && Type.GetTypeCode(t) is >= TypeCode.SByte and <= TypeCode.Decimal ? GridTextAlignment.Right : GridTextAlignment.Left;
        return "dxbl-align-" + a.ToString().ToLowerInvariant();
    }

    // ---- rows, columns, focus ----
    public object GetDataItem(int visibleIndex) => visibleIndex - _base is var i && i >= 0 && i < _view.Count ? _view[i] : null;
    public int GetVisibleRowCount() => Remote && Paged ? _total : _view.Count;
    public object GetRowValue(int visibleIndex, string fieldName) => GetValue(GetDataItem(visibleIndex), fieldName);
    public IReadOnlyList<IGridDataColumn> GetDataColumns() => _columns.OfType<IGridDataColumn>().ToList();
    public IReadOnlyList<IGridColumn> GetVisibleColumns() => _columns.Where(IsColumnShown).ToList<IGridColumn>();
    protected virtual bool IsColumnShown(DxGridColumn column) => column.Visible;
    public object GetFocusedDataItem() => _focused;
    public Task SetFocusedDataItemAsync(object dataItem) { _focused = dataItem; return MakeDataItemVisibleAsync(dataItem); }

    public Task MakeDataItemVisibleAsync(object dataItem)
    {
        int i = _view.IndexOf(dataItem);
        if (i >= 0 && Paged && !Remote) SetPage(i / PageSize);
        return Task.CompletedTask;
    }

    void SetPage(int page)
    {
        _page = Math.Max(0, page);
        if (Remote) _loadTask = LoadRemoteAsync(); else BuildView();
        Refresh();
    }

    public void BeginUpdate() => _updating++;
    public void EndUpdate() { if (_updating > 0 && --_updating == 0) Refresh(); }

    // ---- selection ----
    Task SelectAsync(IEnumerable<object> items)
    {
        var list = items.Where(i => i != null).Distinct().ToList();
        if (SelectionMode == GridSelectionMode.Single && list.Count > 1) list = new() { list[^1] };
        if (list.SequenceEqual(_selected)) return Task.CompletedTask;
        var old = SelectedDataItem;
        _selected = list;
        Refresh();
        var changed = SelectedDataItemsChanged.InvokeAsync(list);
        return Equals(old, SelectedDataItem) ? changed : Task.WhenAll(changed, SelectedDataItemChanged.InvokeAsync(SelectedDataItem));
    }

    public void SelectRow(int visibleIndex, bool selected = true) => SelectDataItem(GetDataItem(visibleIndex), selected);
    public void SelectDataItem(object dataItem, bool selected = true) => SelectDataItems(new[] { dataItem }, selected);
    public void SelectDataItems(IEnumerable<object> dataItems, bool selected = true)
    {
        var items = dataItems.ToList();
        _ = SelectAsync(selected ? _selected.Concat(items) : _selected.Where(i => !items.Contains(i)));
    }
    public void DeselectDataItem(object dataItem) => SelectDataItem(dataItem, false);
    public void DeselectDataItems(IEnumerable<object> dataItems) => SelectDataItems(dataItems, false);
    public void ClearSelection() => _ = SelectAsync(Array.Empty<object>());
    public Task SelectAllAsync(bool selectAll = true) => SelectAsync(selectAll ? _view : Array.Empty<object>());
    public Task DeselectAllAsync() => SelectAsync(Array.Empty<object>());
    public bool IsRowSelected(int visibleIndex) => IsDataItemSelected(GetDataItem(visibleIndex));
    public bool IsDataItemSelected(object dataItem) => dataItem != null && _selected.Contains(dataItem);

    async Task OnRowClick(int visibleIndex, object item, MouseEventArgs e)
    {
        _focused = item;
        if (AllowSelectRowByClick)
            await SelectAsync(SelectionMode == GridSelectionMode.Single || !e.CtrlKey ? new[] { item }
                : IsDataItemSelected(item) ? _selected.Where(i => !Equals(i, item)) : _selected.Append(item));
        await RowClick.InvokeAsync(new GridRowClickEventArgs(this, visibleIndex, null, e.ShiftKey, e.CtrlKey, InputDevice.Mouse));
    }

    // ---- editing ----
    public bool IsEditing() => _editModel != null;
    public bool IsEditingNewRow() => _editModel != null && _editNew;
    public EditContext GetEditContext() => _editContext;
    public Task StartEditNewRowAsync(string fieldName = null) => StartEditAsync(null, fieldName);
    public Task StartEditRowAsync(int visibleIndex, string fieldName = null) => StartEditDataItemAsync(GetDataItem(visibleIndex), fieldName);
    public Task StartEditDataItemAsync(object dataItem, string fieldName = null) => dataItem == null ? Task.CompletedTask : StartEditAsync(dataItem, fieldName);

    async Task StartEditAsync(object item, string fieldName)
    {
        object model = item switch
        {
            null when Data is DataTable t => t.NewRow(),
            null => _itemType == null ? null : Activator.CreateInstance(_itemType),
            _ => Clone(item),
        };
        var e = new GridCustomizeEditModelEventArgs { DataItem = item, EditModel = model, IsNew = item == null };
        await CustomizeEditModel.InvokeAsync(e);
        if (e.EditModel == null) return;
        (_editItem, _editModel, _editNew, _editContext, _editField, _editCell) = (item, e.EditModel, item == null, new EditContext(e.EditModel), fieldName, default);
        Refresh();
    }

    /// <summary>A click on an editable data cell (EditCell/EditRow mode) saves the row being edited, then edits the clicked row from that cell.</summary>
    async Task OnCellClickAsync(object item, DxGridDataColumn column)
    {
        if (_editModel != null) await SaveChangesAsync();
        if (_editModel == null) await StartEditDataItemAsync(item, column.FieldName);
    }

    /// <summary>Gives the focus to the editor of the column named at the start of editing, once its row is drawn.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_editCell.Context == null) return;
        var cell = _editCell;
        (_editField, _editCell) = (null, default);
        await using var module = await DxGridJS.InvokeAsync<IJSObjectReference>("import", "./_content/DevExpress.Blazor/dx-grid.js");
        await module.InvokeVoidAsync("focusEditor", cell);
    }

    static object Clone(object item)
    {
        if (item is not DataRow row) return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);
        var copy = row.Table.NewRow();
        copy.ItemArray = row.ItemArray;
        return copy;
    }

    public async Task SaveChangesAsync()
    {
        if (_editModel == null) return;
        var e = new GridEditModelSavingEventArgs { DataItem = _editItem, EditModel = _editModel, IsNew = _editNew };
        await EditModelSaving.InvokeAsync(e);
        // No validation runs on the edit context before EditModelSaving, whatever
        // ValidationEnabled holds; DevExpress validates the edit model first and keeps the row in
        // edit mode while it is invalid.
        if (e.Cancel) return;
        EndEdit();
        Reload();
    }

    public Task CancelEditAsync() { EndEdit(); Refresh(); return Task.CompletedTask; }
    void EndEdit() => (_editItem, _editModel, _editNew, _editContext) = (null, null, false, null);

    // ---- export ----
    /// <summary>Writes the visible data columns of all filtered, sorted rows to an xlsx file and hands it to the browser.</summary>
    public async Task ExportToXlsxAsync(string fileName, GridXlExportOptions options)
    {
        var columns = GetVisibleColumns().OfType<DxGridDataColumn>().Where(c => !string.IsNullOrEmpty(c.FieldName)).ToList();
        var table = new DataTable();
        foreach (var c in columns)
        {
            var name = string.IsNullOrEmpty(c.Caption) ? c.FieldName : c.Caption;
            while (table.Columns.Contains(name)) name += "_";
            table.Columns.Add(name, typeof(object));
        }
        foreach (var row in _view) table.Rows.Add(columns.Select(c => GetValue(row, c.FieldName)).ToArray());
        using var stream = new MemoryStream();
        // Only SheetName is read from options and raw values are written, so column display
        // formats do not reach the sheet, unlike the DevExpress export, which applies its other
        // options and cell formatting.
        stream.SaveAs(table, sheetName: string.IsNullOrEmpty(options?.SheetName) ? "Sheet1" : options.SheetName);
        fileName = string.IsNullOrEmpty(fileName) ? "Export.xlsx" : fileName.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".xlsx";
        await using var module = await DxGridJS.InvokeAsync<IJSObjectReference>("import", "./_content/DevExpress.Blazor/dx-grid.js");
        await module.InvokeVoidAsync("downloadFile", fileName, stream.ToArray());
    }

    // ---- rendering ----
    /// <summary>Hooks for subclasses: whether rows take a right-click, and what it does.</summary>
    protected virtual bool HasRowContextMenu => false;
    protected virtual Task OnRowContextMenuAsync(int visibleIndex, MouseEventArgs e) => Task.CompletedTask;

    static string WidthStyle(DxGridColumn c) =>
        (string.IsNullOrEmpty(c.Width) || c.Width == "auto" ? "" : $"width:{c.Width}{(c.Width.All(char.IsDigit) ? "px" : "")};")
        + (c is DxGridDataColumn { MinWidth: > 0 } d ? $"min-width:{d.MinWidth}px;" : "");

    string CellClass(DxGridColumn c) => c is DxGridDataColumn d ? GetTextAlignmentCssClass(d) switch
    { "dxbl-align-right" => "dxbl-align-right text-end", "dxbl-align-center" => "dxbl-align-center text-center", var s => s } : "text-center";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (!Remote) ReadLocal();
        var columns = _columns.Where(IsColumnShown).ToList();
        b.OpenElement(0, "div");
        b.AddMultipleAttributes(1, Attributes);
        b.AddAttribute(2, "class", "dxbl-grid d-flex flex-column" + (Attributes?.GetValueOrDefault("class") is string cls ? " " + cls : ""));
        b.OpenComponent<CascadingValue<DxGrid>>(3);
        b.AddComponentParameter(4, "Value", this);
        b.AddComponentParameter(5, "IsFixed", true);
        b.AddComponentParameter(6, "ChildContent", Columns);
        b.CloseComponent();
        b.OpenElement(7, "div");
        b.AddAttribute(8, "style", "overflow:auto;flex:1 1 auto;min-height:0");
        b.OpenElement(9, "table");
        b.AddAttribute(10, "class", "table table-sm table-hover table-bordered mb-0 dxbl-grid-table");
        if (!TextWrapEnabled) b.AddAttribute(11, "style", "white-space:nowrap");
        b.OpenElement(12, "thead");
        b.OpenElement(13, "tr");
        foreach (var c in columns) RenderHeaderCell(b, c);
        b.CloseElement();
        if (ShowFilterRow)
        {
            b.OpenElement(14, "tr");
            b.AddAttribute(15, "class", "dxbl-grid-filter-row");
            foreach (var c in columns) RenderFilterCell(b, c);
            b.CloseElement();
        }
        b.CloseElement();
        b.OpenElement(16, "tbody");
        if (IsEditingNewRow() && EditNewRowPosition == GridEditNewRowPosition.Top) RenderEditRow(b, columns, -1);
        int first = Paged ? (Remote ? _base : _page * PageSize) : 0, last = _base + _view.Count;
        if (Paged) last = Math.Min(last, first + PageSize);
        for (int vi = first; vi < last; vi++)
        {
            var item = GetDataItem(vi);
            if (_editModel != null && !_editNew && Equals(item, _editItem)) RenderEditRow(b, columns, vi);
            else RenderRow(b, columns, vi, item);
        }
        if (IsEditingNewRow() && EditNewRowPosition == GridEditNewRowPosition.Bottom) RenderEditRow(b, columns, -1);
        if (first >= last && !IsEditingNewRow())
            b.AddMarkupContent(17, $"<tr><td class=\"text-center text-muted\" colspan=\"{Math.Max(1, columns.Count)}\">No data to display</td></tr>");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        if (Paged && PagerVisible) RenderPager(b);
        b.CloseElement();
    }

    void RenderHeaderCell(RenderTreeBuilder b, DxGridColumn c)
    {
        b.OpenRegion(20);
        b.OpenElement(0, "th");
        b.AddAttribute(1, "style", WidthStyle(c));
        b.AddAttribute(2, "class", CellClass(c));
        if (c is DxGridDataColumn d)
        {
            if (AllowSort && !string.IsNullOrEmpty(d.FieldName))
            {
                b.AddAttribute(3, "role", "button");
                b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () =>
                {
                    var next = d.CurrentSort == GridColumnSortOrder.Ascending ? GridColumnSortOrder.Descending : GridColumnSortOrder.Ascending;
                    // A header click here clears the sort of every other column, so only one
                    // column sorts at a time, while DevExpress keeps the other sorted columns when
                    // Shift is held.
                    foreach (var other in _columns.OfType<DxGridDataColumn>()) other.CurrentSort = GridColumnSortOrder.None;
                    (d.CurrentSort, d.CurrentSortIndex) = (next, 0);
                    SetPage(0);
                }));
            }
            b.AddContent(5, string.IsNullOrEmpty(d.Caption) ? d.FieldName : d.Caption);
            if (d.CurrentSort != GridColumnSortOrder.None) b.AddContent(6, d.CurrentSort == GridColumnSortOrder.Ascending ? " ▲" : " ▼");
        }
        else if (c is DxGridCommandColumn cc) b.AddContent(7, cc.HeaderTemplate?.Invoke(new GridCommandColumnHeaderTemplateContext()));
        else if (SelectionMode == GridSelectionMode.Multiple)
        {
            bool all = _view.Count > 0 && _view.All(IsDataItemSelected);
            b.OpenElement(8, "input");
            b.AddAttribute(9, "type", "checkbox");
            b.AddAttribute(10, "class", "form-check-input");
            b.AddAttribute(11, "checked", all);
            b.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectAllAsync(!all)));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    void RenderFilterCell(RenderTreeBuilder b, DxGridColumn c)
    {
        b.OpenRegion(21);
        b.OpenElement(0, "td");
        if (c is DxGridDataColumn d)
        {
            if (d.FilterRowCellTemplate != null) b.AddContent(1, d.FilterRowCellTemplate(new GridDataColumnFilterRowCellTemplateContext { Grid = this, Column = d }));
            else if (!string.IsNullOrEmpty(d.FieldName))
            {
                b.OpenElement(2, "input");
                b.AddAttribute(3, "class", "form-control form-control-sm");
                b.AddAttribute(4, "value", Convert.ToString(GetFilter(d), CultureInfo.CurrentCulture));
                b.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetFilter(d, e.Value as string)));
                b.CloseElement();
            }
        }
        else if (c is DxGridCommandColumn cc) b.AddContent(6, cc.FilterRowCellTemplate?.Invoke(new GridCommandColumnFilterRowCellTemplateContext()));
        b.CloseElement();
        b.CloseRegion();
    }

    void RenderRow(RenderTreeBuilder b, List<DxGridColumn> columns, int vi, object item)
    {
        var args = new GridCustomizeElementEventArgs { ElementType = GridElementType.DataRow, VisibleIndex = vi, Grid = this };
        CustomizeElement?.Invoke(args);
        bool selected = IsDataItemSelected(item);
        b.OpenRegion(22);
        b.OpenElement(0, "tr");
        b.AddAttribute(1, "class", "dxbl-grid-row" + (selected ? " dxbl-grid-selected-row table-active" : "")
            + (FocusedRowEnabled && item != null && Equals(item, _focused) ? " dxbl-grid-focused-row table-primary" : "") + (args.CssClass is { } css ? " " + css : ""));
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnRowClick(vi, item, e)));
        b.AddAttribute(3, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, e =>
            RowDoubleClick.InvokeAsync(new GridRowClickEventArgs(this, vi, null, e.ShiftKey, e.CtrlKey, InputDevice.Mouse))));
        if (HasRowContextMenu)
        {
            b.AddAttribute(4, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnRowContextMenuAsync(vi, e)));
            b.AddEventPreventDefaultAttribute(5, "oncontextmenu", true);
        }
        foreach (var c in columns)
        {
            b.OpenElement(6, "td");
            b.AddAttribute(7, "class", CellClass(c));
            if (c is DxGridDataColumn d)
            {
                var value = GetValue(item, d.FieldName);
                var ctx = new GridDataColumnCellDisplayTemplateContext { DataColumn = d, DataItem = item, Value = value, DisplayText = Format(value, d.DisplayFormat) };
                if (EditMode is GridEditMode.EditCell or GridEditMode.EditRow && EditModelSaving.HasDelegate && d.DataRowEditorVisible)
                    b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellClickAsync(item, d)));
                var template = d.CellDisplayTemplate ?? DataColumnCellDisplayTemplate;
                if (template != null) b.AddContent(8, template(ctx)); else b.AddContent(9, ctx.DisplayText);
            }
            else if (c is DxGridCommandColumn cc)
                b.AddContent(10, cc.CellDisplayTemplate?.Invoke(new GridCommandColumnCellDisplayTemplateContext { VisibleIndex = vi, CommandColumn = cc, DataItem = item }));
            else
            {
                b.OpenElement(11, "input");
                b.AddAttribute(12, "type", "checkbox");
                b.AddAttribute(13, "class", "form-check-input");
                b.AddAttribute(14, "checked", selected);
                b.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectDataItem(item, !selected)));
                b.AddEventStopPropagationAttribute(16, "onclick", true);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        // Detail rows appear here only in Always mode; with Auto, DevExpress adds expand and
        // collapse buttons to each row, which this stub never draws, so no detail row shows.
        if (DetailRowTemplate != null && DetailRowDisplayMode == GridDetailRowDisplayMode.Always)
        {
            b.OpenElement(17, "tr");
            b.OpenElement(18, "td");
            b.AddAttribute(19, "colspan", columns.Count);
            b.AddContent(20, DetailRowTemplate(new GridDetailRowTemplateContext { VisibleIndex = vi, DataItem = item }));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseRegion();
    }

    void RenderEditRow(RenderTreeBuilder b, List<DxGridColumn> columns, int vi)
    {
        var model = _editModel;
        b.OpenRegion(23);
        b.OpenElement(0, "tr");
        b.AddAttribute(1, "class", "dxbl-grid-edit-row");
        b.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => e.Key == "Enter" ? SaveChangesAsync() : e.Key == "Escape" ? CancelEditAsync() : Task.CompletedTask));
        foreach (var c in columns)
        {
            b.OpenElement(2, "td");
            b.AddAttribute(3, "class", CellClass(c));
            if (c is DxGridDataColumn d)
            {
                b.AddElementReferenceCapture(20, r => { if (_editField != null && d.FieldName == _editField) _editCell = r; });
                if (d.CellEditTemplate != null) b.AddContent(4, d.CellEditTemplate(new GridDataColumnCellEditTemplateContext { EditModel = model, VisibleIndex = vi }));
                else if (d.DataRowEditorVisible && !string.IsNullOrEmpty(d.FieldName))
                {
                    b.OpenElement(5, "input");
                    b.AddAttribute(6, "class", "form-control form-control-sm");
                    b.AddAttribute(7, "value", Convert.ToString(GetValue(model, d.FieldName), CultureInfo.CurrentCulture));
                    b.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetValue(model, d.FieldName, e.Value as string)));
                    b.CloseElement();
                }
                else b.AddContent(9, Format(GetValue(model, d.FieldName), d.DisplayFormat));
            }
            else if (c is DxGridCommandColumn cc)
            {
                if (cc.CellEditTemplate != null) b.AddContent(10, cc.CellEditTemplate(new GridCommandColumnCellEditTemplateContext { VisibleIndex = vi, EditModel = model }));
                else
                {
                    b.OpenElement(11, "a");
                    b.AddAttribute(12, "class", "cursor-pointer me-2");
                    b.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, SaveChangesAsync));
                    b.AddContent(14, "Save");
                    b.CloseElement();
                    b.OpenElement(15, "a");
                    b.AddAttribute(16, "class", "cursor-pointer");
                    b.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, CancelEditAsync));
                    b.AddContent(18, "Cancel");
                    b.CloseElement();
                }
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    void RenderPager(RenderTreeBuilder b)
    {
        int pages = Math.Max(1, (GetVisibleRowCount() + PageSize - 1) / PageSize), from = Math.Max(0, Math.Min(_page - 3, pages - 7));
        b.OpenRegion(24);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dxbl-pager d-flex align-items-center gap-1 p-1");
        PagerButton("‹", _page - 1);
        for (int p = from; p < Math.Min(pages, from + 7); p++) PagerButton((p + 1).ToString(), p);
        PagerButton("›", _page + 1);
        if (PageSizeSelectorVisible)
        {
            b.OpenElement(8, "select");
            b.AddAttribute(9, "class", "form-select form-select-sm w-auto ms-2");
            b.AddAttribute(10, "value", PageSize.ToString());
            b.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { PageSize = int.Parse((string)e.Value); SetPage(0); }));
            foreach (var size in new[] { 10, 20, 50, 100 }.Append(PageSize).Distinct().Order())
            {
                b.OpenElement(12, "option");
                b.AddAttribute(13, "value", size.ToString());
                b.AddContent(14, size);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();

        void PagerButton(string text, int page)
        {
            b.OpenRegion(15);
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", "btn btn-sm " + (page == _page && text != "‹" && text != "›" ? "btn-primary" : "btn-light"));
            b.AddAttribute(3, "disabled", page < 0 || page >= pages);
            b.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () => SetPage(page)));
            b.AddContent(5, text);
            b.CloseElement();
            b.CloseRegion();
        }
    }
}
