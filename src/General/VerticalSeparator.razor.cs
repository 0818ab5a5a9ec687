/*
 * Adds extra classes after the separator's fixed classes on a div with a one-pixel right border.
 */
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;

public partial class VerticalSeparator
{
    [Parameter]
    public string CssClass { get; set; }
}
