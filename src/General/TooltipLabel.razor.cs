/*
 * Supplies parameters for a label that gets an id, a tooltip toggle and a title only when
 * TooltipEnabled is set. The title falls back to Label when TooltipText is null. Setting Required
 * adds a marker class to the label's CSS.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Client.Components.General;

public partial class TooltipLabel {
    [Parameter] public bool TooltipEnabled { get; set; } = true;
    [Parameter] public string Label { get; set; } = "";
    [Parameter] public string For { get; set; } = "";
    [Parameter] public string TooltipText { get; set; }
    [Parameter] public string LabelCssClass { get; set; }
    [Parameter] public bool Required { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Inject] public IJSRuntime JS { get; set; }
    /// <summary>
    /// A new Guid per instance, used as the label's id while tooltips are enabled.
    /// </summary>
    Guid TooltipId { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Runs on every parameter update and appends the required-marker class to LabelCssClass unless
    /// it already holds it, as a class kept from the last update does when the parent passes none.
    /// When no class was passed, the concatenation starts from null and yields the marker class
    /// with a leading space.
    /// </summary>
    protected override void OnParametersSet() {
        if (Required && LabelCssClass?.Contains("quavinex-required-label") != true)
            LabelCssClass += " quavinex-required-label";
        base.OnParametersSet();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender) {
        await base.OnAfterRenderAsync(firstRender);
    }
}
