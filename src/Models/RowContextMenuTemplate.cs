/*
 * Two holders filled by their constructors: one pairs a GridView with a row's visible index for a
 * context menu item template, the other pairs DevExpress context menu customization event args
 * with that index.
 */
using Client.Components.General;

namespace Client.Components.Models;
public class RowContextMenuItemTemplateContext
{
    public GridView Grid { get; set; }
    public int VisibleIndex { get; set; }

    public RowContextMenuItemTemplateContext(GridView grid, int visibleIndex)
    {
        Grid = grid;
        VisibleIndex = visibleIndex;
    }
}
public class RowContextMenuArgs
{
    public DevExpress.Blazor.GridCustomizeContextMenuEventArgs EventArgs { get; set; }
    public int VisibleIndex { get; set; }

    public RowContextMenuArgs(DevExpress.Blazor.GridCustomizeContextMenuEventArgs eventArgs, int visibleIndex)
    {
        EventArgs = eventArgs;
        VisibleIndex = visibleIndex;
    }
}
