/*
 * Declares one context menu item for a grid row: whenever parameters are set it registers itself
 * with the grid under the row's visible index taken from the cascading context, and on disposal it
 * unregisters.
 */
using Microsoft.AspNetCore.Components;
using DevExpress.Blazor;
using Client.Components.Models;

namespace Client.Components.General;

public class QuavinexRowContextMenuItem : ComponentBase, IDisposable
{
    [Parameter]
    public RenderFragment<IContextMenuItemInfo>? SubMenuTemplate { get; set; }
    [Parameter]
    public RenderFragment? Items { get; set; }
    [Parameter]
    public EventCallback<ContextMenuItemClickEventArgs> Click { get; set; }
    [CascadingParameter]
    public RowContextMenuItemTemplateContext? Context { get; set; }

    [Parameter]
    public string Text { get; set; }
    [Parameter]
    public string CssClass { get; set; }
    [Parameter]
    public bool BeginGroup { get; set; }
    [Parameter]
    public bool Enabled { get; set; } = true;

    protected override void OnParametersSet()
    {
	    base.OnParametersSet();
	    // Outside a row context menu template no context cascades, so the item is never
	    // registered.
	    if (Context != null)
	    {
		    Context.Grid.RegisterContextMenuItem(Context.VisibleIndex, this);
	    }
    }

    public void Dispose() => Context?.Grid.UnregisterContextMenuItem(this);
}
