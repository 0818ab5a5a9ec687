/*
 * Extends DxGrid with a pager and page size set from parameters, a context menu component rendered
 * before the grid, and column hiding kept in a local set. Right-clicking a row builds a menu from
 * the OnRowContextMenu handler's items plus the items registered for that row index, and the
 * header menu lists data columns to toggle. Both menus reuse one captured DxContextMenu by
 * swapping its Items before showing it.
 */
using Client.Components.Models;
using Client.Components.Utilities;
using Client.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Client.Components.General;

/// <summary>
/// The project's standard grid: a DxGrid with its own pager switch and page size, a row context menu
/// (items from OnRowContextMenu and QuavinexRowContextMenuItems registered per row), a header menu
/// that shows and hides columns, the record count and a row double-click raised from code.
/// </summary>
public class GridView : DxGrid
{
    [Parameter] public string? ID { get; set; }
    [Parameter] public bool Pager { get; set; } = true;
    /// <summary>
    /// Zero or less means 10 rows while paging is on.
    /// </summary>
    [Parameter] public int PagerSize { get; set; }
    [Parameter] public bool ShowAllRows { get; set; }
    [Parameter] public bool ShowRowContextMenu { get; set; }
    [Parameter] public bool CustomCellColumns { get; set; }
    [Parameter] public EventCallback<RowContextMenuArgs> OnRowContextMenu { get; set; }

    /// <summary>
    /// Registered items keyed by the row's visible index; each item lives under one index only.
    /// </summary>
    readonly Dictionary<int, List<QuavinexRowContextMenuItem>> _rowMenuItems = new();
    /// <summary>
    /// Columns the user hid from the header menu; IsColumnShown consults this set.
    /// </summary>
    readonly HashSet<DxGridColumn> _hiddenColumns = new();
    DxContextMenu? _menu;
    (bool, bool, int)? _pager;

    public int ItemCount => GetVisibleRowCount();

    protected override void OnParametersSet()
    {
        // The attribute dictionary is created when missing so the id can be written.
        if (ID != null) (Attributes ??= new())["id"] = ID;
        // Only a change of these parameters resets the page size the user picked.
        if (_pager != (Pager, ShowAllRows, PagerSize))
        {
            _pager = (Pager, ShowAllRows, PagerSize);
            // For example, Pager true, ShowAllRows false and PagerSize 0 give 10, and PagerSize 25
            // gives 25. ShowAllRows or a disabled pager gives 0.
            PageSize = ShowAllRows || !Pager ? 0 : PagerSize > 0 ? PagerSize : 10;
        }
        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The region gives the menu its own sequence numbers, apart from those the base grid
        // renders next.
        builder.OpenRegion(100);
        InternalBuildRenderTree(builder);
        builder.CloseRegion();
        base.BuildRenderTree(builder);
    }

    /// <summary>Renders the grid's menu and sets the default cell view; subclasses add to it before the table is drawn.</summary>
    protected virtual void InternalBuildRenderTree(RenderTreeBuilder builder)
    {
        // This only fills an unset template, so a template from the caller is kept.
        if (!CustomCellColumns) DataColumnCellDisplayTemplate ??= context => GridHelper.GetDefaultGridColumnView(context, this);
        builder.OpenComponent<DxContextMenu>(0);
        builder.AddComponentReferenceCapture(1, menu => _menu = (DxContextMenu)menu);
        builder.CloseComponent();
    }

    public void RegisterContextMenuItem(int visibleIndex, QuavinexRowContextMenuItem item)
    {
        // Removed first, so moving an item to another row does not leave it on both.
        UnregisterContextMenuItem(item);
        (_rowMenuItems.TryGetValue(visibleIndex, out var list) ? list : _rowMenuItems[visibleIndex] = new()).Add(item);
    }

    /// <summary>Takes an item off the row it was registered on, when it moves to another row or leaves the grid.</summary>
    public void UnregisterContextMenuItem(QuavinexRowContextMenuItem item)
    {
        foreach (var items in _rowMenuItems.Values) items.Remove(item);
    }

    protected override bool HasRowContextMenu => ShowRowContextMenu || OnRowContextMenu.HasDelegate || _rowMenuItems.Count > 0;

    protected override async Task OnRowContextMenuAsync(int visibleIndex, MouseEventArgs e)
    {
        // A fresh args object is created per click. The handler fills its Items, which are read
        // back as the grid's item collection.
        var args = new GridCustomizeContextMenuEventArgs();
        await OnRowContextMenu.InvokeAsync(new RowContextMenuArgs(args, visibleIndex));
        var custom = (GridContextMenuItemCollection)args.Items;
        var registered = _rowMenuItems.GetValueOrDefault(visibleIndex) ?? new();
        // No menu opens when the row has no visible custom item and no registered item.
        if (custom.Any(i => i.Visible) || registered.Count > 0)
            await ShowMenuAsync(e, builder => { CustomItems(custom)(builder); RegisteredItems(registered)(builder); });
    }

    /// <summary>Lists the data columns; clicking one shows or hides it.</summary>
    public Task OpenHeaderContextMenu(MouseEventArgs e) => ShowMenuAsync(e, builder =>
    {
        // Hiding adds a column to _hiddenColumns without changing Visible, so hidden columns stay
        // listed with an empty box and can be shown again.
        foreach (var column in GetDataColumns().OfType<DxGridDataColumn>().Where(c => c.Visible && c.ShowInColumnChooser))
        {
            builder.OpenComponent<DxContextMenuItem>(0);
            builder.AddComponentParameter(1, "Text", column.Caption ?? column.FieldName);
            builder.AddComponentParameter(2, "IconCssClass", _hiddenColumns.Contains(column) ? "far fa-square" : "fas fa-check-square");
            builder.AddComponentParameter(3, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, () =>
            {
                // Remove fails when the column was shown, so it is then added, which makes the
                // click a toggle.
                if (!_hiddenColumns.Remove(column)) _hiddenColumns.Add(column);
            }));
            builder.CloseComponent();
        }
    });

    protected override bool IsColumnShown(DxGridColumn column) => base.IsColumnShown(column) && !_hiddenColumns.Contains(column);

    async Task ShowMenuAsync(MouseEventArgs e, RenderFragment items)
    {
        // Nothing is shown before the menu reference is captured.
        if (_menu == null) return;
        // Items is replaced on every show, so the row and header menus share the one component.
        _menu.Items = items;
        await _menu.ShowAsync(e);
    }

    RenderFragment CustomItems(IEnumerable<GridContextMenuItem> items) => builder =>
    {
        foreach (var item in items.Where(i => i.Visible))
        {
            builder.OpenComponent<DxContextMenuItem>(0);
            builder.AddComponentParameter(1, "Text", item.Text);
            builder.AddComponentParameter(2, "IconCssClass", item.IconCssClass);
            builder.AddComponentParameter(3, "BeginGroup", item.BeginGroup);
            builder.AddComponentParameter(4, "Enabled", item.Enabled);
            // A null Click is allowed, and the item then does nothing.
            builder.AddComponentParameter(5, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, () => item.Click?.Invoke()));
            // Sub-items render through the same builder, so nested levels keep the visibility
            // filter.
            if (item.SubItems.Count > 0) builder.AddComponentParameter(6, "Items", CustomItems(item.SubItems));
            builder.CloseComponent();
        }
    };

    RenderFragment RegisteredItems(List<QuavinexRowContextMenuItem> items) => builder =>
    {
        foreach (var item in items)
        {
            builder.OpenComponent<DxContextMenuItem>(0);
            builder.AddComponentParameter(1, "BeginGroup", item.BeginGroup);
            builder.AddComponentParameter(2, "Text", item.Text);
            // fs-6 applies when the item sets no class.
            builder.AddComponentParameter(3, "CssClass", item.CssClass ?? "fs-6");
            builder.AddComponentParameter(4, "Click", item.Click);
            builder.AddComponentParameter(5, "Items", item.Items);
            builder.AddComponentParameter(6, "Enabled", item.Enabled);
            builder.AddComponentParameter(7, "SubMenuTemplate", item.SubMenuTemplate);
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// Raises RowDoubleClick from code with arguments built for the given row and column.
    /// </summary>
    public Task InvokeRowDoubleClick(int visibleIndex, IGridColumn column, bool shiftKey, bool ctrlKey, InputDevice device) =>
        RowDoubleClick.InvokeAsync(GridRowClickEventArgsHelper.Create(this, visibleIndex, column, shiftKey, ctrlKey, device));

    public RenderHelper GetRenderHelper() => new(this);

    /// <summary>
    /// Nested inside the grid, so it can call the grid's GetTextAlignmentCssClass on behalf of
    /// other code.
    /// </summary>
    public class RenderHelper(GridView grid)
    {
        public string GetTextAlignmentCssClass(IGridDataColumn column) => grid.GetTextAlignmentCssClass(column);
    }
}
