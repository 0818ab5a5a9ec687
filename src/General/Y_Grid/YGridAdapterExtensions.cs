using Client.Components.Grid;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Components.General.Y_Grid;

/// <summary>
/// GridAdapter replacement extension methods for YGrid
/// </summary>
public static class YGridAdapterExtensions
{
    /// <summary>
    /// Gets the inner GridRef via reflection
    /// </summary>
    private static DevExpress.Blazor.DxGrid GetInnerGridRef<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        if (grid == null) return null;
        
        // Use reflection to access the public GridRef property
        var gridRefProperty = grid.GetType().GetProperty("GridRef", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        return gridRefProperty?.GetValue(grid) as DevExpress.Blazor.DxGrid;
    }

    /// <summary>
    /// Reloads the grid data
    /// </summary>
    public static void Reload<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        GetInnerGridRef(grid)?.Reload();
    }

    /// <summary>
    /// Deselects all rows
    /// </summary>
    public static async Task DeselectAllAsync<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            await gridRef.DeselectAllAsync();
    }

    /// <summary>
    /// Selects all rows
    /// </summary>
    public static async Task SelectAllAsync<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            await gridRef.SelectAllAsync(true);
    }

    /// <summary>
    /// Selects a row by visible index
    /// </summary>
    public static void SelectRow<TItem>(this YGrid<TItem> grid, int visibleIndex) where TItem : class, new()
    {
        GetInnerGridRef(grid)?.SelectRow(visibleIndex, true);
    }

    /// <summary>
    /// Checks if a row is selected
    /// </summary>
    public static bool IsRowSelected<TItem>(this YGrid<TItem> grid, int visibleIndex) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.IsRowSelected(visibleIndex) ?? false;
    }

    /// <summary>
    /// Gets all selected data items
    /// </summary>
    public static List<TItem> GetSelectedDatas<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        if (grid == null) return new List<TItem>();
        var gridRef = GetInnerGridRef(grid);
        if (gridRef == null) return new List<TItem>();
        
        // Use reflection to access SelectedDataItems
        var selectedDataItemsProperty = gridRef.GetType().GetProperty("SelectedDataItems");
        var selectedItems = selectedDataItemsProperty?.GetValue(gridRef) as System.Collections.Generic.IReadOnlyList<object>;
        
        return selectedItems?.Cast<TItem>().ToList() ?? new List<TItem>();
    }

    /// <summary>
    /// Gets the currently focused data item
    /// </summary>
    public static TItem GetFocusedDataItem<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        return gridRef?.GetFocusedDataItem() as TItem;
    }

    /// <summary>
    /// Gets a data item at a specific visible index
    /// </summary>
    public static TItem GetDataItem<TItem>(this YGrid<TItem> grid, int visibleIndex) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        return gridRef?.GetDataItem(visibleIndex) as TItem;
    }

    /// <summary>
    /// Saves all pending changes
    /// </summary>
    public static async Task SaveChangesAsync<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            await gridRef.SaveChangesAsync();
    }

    /// <summary>
    /// Checks if the grid is currently in edit mode
    /// </summary>
    public static bool IsEditing<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.IsEditing() ?? false;
    }

    /// <summary>
    /// Checks if currently editing a new row
    /// </summary>
    public static bool IsEditingNewRow<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.IsEditingNewRow() ?? false;
    }

    /// <summary>
    /// Deselects a specific data item
    /// </summary>
    public static void DeselectDataItem<TItem>(this YGrid<TItem> grid, TItem item) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            gridRef.DeselectDataItem(item);
    }

    /// <summary>
    /// Gets the edit context for the grid
    /// </summary>
    public static object GetEditContext<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.GetEditContext();
    }

    /// <summary>
    /// Starts editing a specific data item
    /// </summary>
    public static async Task StartEditDataItemAsync<TItem>(this YGrid<TItem> grid, TItem item, string fieldName = null) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
        {
            if (string.IsNullOrEmpty(fieldName))
                await gridRef.StartEditDataItemAsync(item, null);
            else
                await gridRef.StartEditDataItemAsync(item, fieldName);
        }
    }

    /// <summary>
    /// Starts editing a row by visible index
    /// </summary>
    public static async Task StartEditRowAsync<TItem>(this YGrid<TItem> grid, int visibleIndex, string fieldName = null) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
        {
            if (string.IsNullOrEmpty(fieldName))
                await gridRef.StartEditRowAsync(visibleIndex, null);
            else
                await gridRef.StartEditRowAsync(visibleIndex, fieldName);
        }
    }

    /// <summary>
    /// Starts editing a new row
    /// </summary>
    public static async Task StartEditNewRowAsync<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            await gridRef.StartEditNewRowAsync(null);
    }

    /// <summary>
    /// Cancels the current edit operation
    /// </summary>
    public static async Task CancelEditAsync<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef != null)
            await gridRef.CancelEditAsync();
    }

    /// <summary>
    /// Begins grid update (for batch operations)
    /// </summary>
    public static void BeginUpdate<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        GetInnerGridRef(grid)?.BeginUpdate();
    }

    /// <summary>
    /// Ends grid update
    /// </summary>
    public static void EndUpdate<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        GetInnerGridRef(grid)?.EndUpdate();
    }

    /// <summary>
    /// Gets the visible columns
    /// </summary>
    public static IReadOnlyList<DevExpress.Blazor.IGridColumn> GetVisibleColumns<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.GetVisibleColumns();
    }

    /// <summary>
    /// Gets data columns
    /// </summary>
    public static IReadOnlyList<DevExpress.Blazor.IGridDataColumn> GetDataColumns<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        return GetInnerGridRef(grid)?.GetDataColumns();
    }

    /// <summary>
    /// Refreshes the grid display (alias for Reload)
    /// </summary>
    public static void RefreshGrid<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        grid?.Reload();
    }

    /// <summary>
    /// Gets selected data items
    /// </summary>
    public static IReadOnlyList<object> GetSelectedDataItems<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef == null) return null;
        
        var selectedDataItemsProperty = gridRef.GetType().GetProperty("SelectedDataItems");
        return selectedDataItemsProperty?.GetValue(gridRef) as System.Collections.Generic.IReadOnlyList<object>;
    }

    /// <summary>
    /// Sets focused data item
    /// </summary>
    public static async Task SetFocusedDataItemAsync<TItem>(this YGrid<TItem> grid, object item) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        if (gridRef == null) return;
        await gridRef.SetFocusedDataItemAsync(item);
    }

    /// <summary>
    /// Gets the selected data item from grid
    /// </summary>
    public static object SelectedDataItem<TItem>(this YGrid<TItem> grid) where TItem : class, new()
    {
        var gridRef = GetInnerGridRef(grid);
        return gridRef?.SelectedDataItem;
    }

}
