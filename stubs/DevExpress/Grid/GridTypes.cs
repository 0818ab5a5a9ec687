// Stands in for DevExpress Blazor: the grid's enums, interfaces, template contexts and event args.
namespace DevExpress.Blazor;

public enum GridColumnResizeMode { Disabled, NextColumn, ColumnsContainer }
public enum GridColumnSortOrder { None, Ascending, Descending }
public enum GridDetailRowDisplayMode { Auto, Always, Never }
public enum GridEditMode { EditCell, EditRow, EditForm, PopupEditForm }
public enum GridEditNewRowPosition { Top, Bottom }
/// <summary>
/// Only DataRow exists here; DevExpress defines many more element types, such as header and group
/// rows.
/// </summary>
public enum GridElementType { DataRow }
public enum GridEnterKeyDirection { Row, Column }
public enum GridFooterDisplayMode { Auto, Always, Never }
public enum GridSelectionMode { Single, Multiple }
public enum GridTextAlignment { Auto, Left, Center, Right }
public enum InputDevice { Mouse, Keyboard }

public interface IGrid { object GetRowValue(int visibleIndex, string fieldName); }
public interface IGridColumn { }
public interface IGridCommandColumn : IGridColumn { }
public interface IGridDataColumn : IGridColumn { string FieldName { get; } GridTextAlignment TextAlignment { get; } }

public interface IContextMenuItem
{
    string IconCssClass { get; set; }
    bool Enabled { get; set; }
    bool BeginGroup { get; set; }
    bool Visible { get; set; }
    IContextMenuItemCollection Items { get; }
}
public interface IContextMenuItemCollection { IContextMenuItem AddCustomItem(string text, Action click); }

/// <summary>A context menu entry added by AddCustomItem; Text and Click are what the menu shows and runs.</summary>
public class GridContextMenuItem : IContextMenuItem
{
    public string Text { get; set; }
    public Action Click { get; set; }
    public string IconCssClass { get; set; }
    public bool Enabled { get; set; } = true;
    public bool BeginGroup { get; set; }
    public bool Visible { get; set; } = true;
    public IContextMenuItemCollection Items => SubItems;
    public GridContextMenuItemCollection SubItems { get; } = new();
}
public class GridContextMenuItemCollection : List<GridContextMenuItem>, IContextMenuItemCollection
{
    public IContextMenuItem AddCustomItem(string text, Action click) { var i = new GridContextMenuItem { Text = text, Click = click }; Add(i); return i; }
}
public class GridCustomizeContextMenuEventArgs
{
    public IContextMenuItemCollection Items { get; } = new GridContextMenuItemCollection();
}

public class GridXlExportOptions { public string SheetName { get; set; } }
public class GridCustomDataSourceExceptionHandlerArgs { public bool Handled { get; set; } }

public class GridRowClickEventArgs : EventArgs
{
    internal GridRowClickEventArgs(IGrid grid, int visibleIndex, IGridColumn column, bool shiftKey, bool ctrlKey, InputDevice inputDevice)
    { Grid = grid; VisibleIndex = visibleIndex; Column = column; }
    public IGrid Grid { get; }
    public int VisibleIndex { get; }
    public IGridColumn Column { get; }
}

public class GridCustomizeElementEventArgs
{
    public GridElementType ElementType { get; init; }
    public IGrid Grid { get; init; }
    public int VisibleIndex { get; init; }
    public string CssClass { get; set; }
}
public class GridCustomizeEditModelEventArgs
{
    public object DataItem { get; init; }
    public object EditModel { get; set; }
    public bool IsNew { get; init; }
}
public class GridEditModelSavingEventArgs
{
    public object DataItem { get; init; }
    public object EditModel { get; init; }
    public bool IsNew { get; init; }
    public bool Cancel { get; set; }
}

public class GridDataColumnCellDisplayTemplateContext
{
    public IGridDataColumn DataColumn { get; init; }
    public object DataItem { get; init; }
    public object Value { get; init; }
    public string DisplayText { get; init; }
    /// <summary>
    /// Always equals DisplayText in this stub; DevExpress wraps the text that matches the grid's
    /// search in highlight markup.
    /// </summary>
    public string HighlightedDisplayText => DisplayText;
}
public class GridDataColumnCellEditTemplateContext
{
    public object EditModel { get; init; }
    public int VisibleIndex { get; init; }
}
public class GridDataColumnFilterRowCellTemplateContext
{
    internal DxGrid Grid; internal DxGridDataColumn Column;
    public object FilterRowValue { get => Grid.GetFilter(Column); set => Grid.SetFilter(Column, value); }
}
public class GridCommandColumnCellDisplayTemplateContext
{
    public int VisibleIndex { get; init; }
    public IGridCommandColumn CommandColumn { get; init; }
    public object DataItem { get; init; }
}
public class GridCommandColumnCellEditTemplateContext { public int VisibleIndex { get; init; } public object EditModel { get; init; } }
public class GridCommandColumnHeaderTemplateContext { }
public class GridCommandColumnFilterRowCellTemplateContext { }
public class GridDetailRowTemplateContext { public int VisibleIndex { get; init; } public object DataItem { get; init; } }
