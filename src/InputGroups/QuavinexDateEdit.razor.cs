/*
 * Renders a labelled date field by building the render tree by hand: a TooltipLabel, a DxDateEdit
 * bound to Value, and, only when InfoTooltip is non-empty, a "?" icon with a fixed-position tip.
 * Date changes flow back through OnDateChanged to the parent's ValueChanged for two-way binding.
 * The tip's visibility is the showTooltip flag, which click, hover and a one-shot timer all
 * change. Its screen position comes from a JavaScript function registered once per instance after
 * the first render. Both the function and the element ids are keyed by a random per-instance id.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Client.Components.InputGroups;

public class QuavinexDateEdit : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; }
    [Inject] private Microsoft.Extensions.Localization.IStringLocalizer<Resources.Resource> Localizer { get; set; }
    [Inject] private Utilities.PermissionManager permissionManager { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private Utilities.ShortcutManager ShortcutManager { get; set; }
    [Inject] private Services.LoadingManager LoadingManager { get; set; }
    [Parameter] public DateTime Value { get; set; }
    [Parameter] public EventCallback<DateTime> ValueChanged { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public string Label { get; set; }
    [Parameter] public string InfoTooltip { get; set; }
    [Parameter] public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";
    [Parameter] public string Mask { get; set; } = DateTimeMask.ShortDate;
    [Parameter] public CultureInfo Culture { get; set; } = new CultureInfo("tr-TR");
    [Parameter] public MaskCaretMode CaretMode { get; set; } = MaskCaretMode.Advancing;
    [Parameter] public string CssClass { get; set; } = "";

    /// <summary>
    /// Set once per instance when it is constructed, so the element ids and the window function
    /// name differ between several fields on one page.
    /// </summary>
    private string id { get; set; } = GenerateGuid();
    private bool showTooltip = false;
    private Timer tooltipTimer;

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diff can match frames between renders,
    /// and the tooltip block's numbers stay stable whether or not it is emitted.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "align-items-center d-flex flex-nowrap p-2 " + CssClass);
        builder.AddAttribute(2, "style", "position: relative;");

        builder.OpenComponent<General.TooltipLabel>(4);
        builder.AddComponentParameter(5, "Label", Label);
        builder.AddComponentParameter(6, "LabelCssClass", LabelCssClass);
        builder.AddComponentParameter(7, "TooltipEnabled", true);
        builder.AddComponentParameter(8, "TooltipText", Label);
        builder.CloseComponent();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "style", "position: relative; width: 100%;");

        builder.OpenComponent<DxDateEdit<DateTime>>(13);
        builder.AddComponentParameter(14, "Mask", Mask);
        builder.AddComponentParameter(15, "CssClass", "quavinex-text-input w-100");
        builder.AddComponentParameter(16, "Date", Value);
        builder.AddComponentParameter(17, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(18, "PickerDisplayMode", DatePickerDisplayMode.DropDown);
        // The lambda is an EventCallback created with this as receiver, so the component
        // re-renders after each date change.
        builder.AddComponentParameter(19, "DateChanged",
            EventCallback.Factory.Create<DateTime>(this, (DateTime newValue) => OnDateChanged(newValue)));
        // The mask settings are passed as child content because the caret mode and culture are set
        // through a nested DxDateTimeMaskProperties component.
        builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(maskBuilder =>
        {
            maskBuilder.OpenComponent<DxDateTimeMaskProperties>(21);
            maskBuilder.AddComponentParameter(22, "CaretMode", CaretMode);
            maskBuilder.AddComponentParameter(23, "Culture", Culture);
            maskBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        if (!string.IsNullOrEmpty(InfoTooltip))
        {
            builder.OpenElement(24, "label");
            builder.AddAttribute(25, "class", "quavinex-floating-label");
            builder.AddAttribute(26, "style", "position: absolute; top: 50%; right: 10px; transform: translateY(-50%);");

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "tooltip-background");

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "tooltip-icon");
            builder.AddAttribute(33, "id", "tooltip-icon-" + id);
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
            // Stopping propagation keeps a click on the icon from reaching the surrounding field
            // elements.
            builder.AddEventStopPropagationAttribute(35, "onclick", true);
            builder.AddAttribute(36, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltip));
            builder.AddAttribute(37, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltip));
            builder.AddContent(39, " ? ");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "id", "tooltip-" + id);
            // Only the "show" class changes with showTooltip; the div stays in the DOM, so the
            // script can measure it and move it.
            builder.AddAttribute(42, "class", "global-tooltip " + (showTooltip ? "show" : ""));
            builder.AddAttribute(43, "style", "position: fixed; z-index: 999999;");
            builder.AddContent(45, InfoTooltip);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The icon and tip elements exist only when InfoTooltip is non-empty, and registering once
        // is enough because the ids never change.
        if (firstRender && !string.IsNullOrEmpty(InfoTooltip))
        {
            // On mouseenter the tip sits 10px right of the icon and is centred vertically on it.
            // Each run sets the icon's one mouseenter handler, replacing rather than adding to the
            // handler of an earlier run. For example, an icon with right 200, top 100 and height
            // 20, and a tip 40 high, gives left 210px and top 100 - 20 + 10 = 90px.
            await JS.InvokeVoidAsync("eval", $@"
                window.initTooltip_{id} = function() {{
                    const tooltipIcon = document.getElementById('tooltip-icon-{id}');
                    const tooltip = document.getElementById('tooltip-{id}');

                    if (tooltipIcon && tooltip) {{
                        tooltipIcon.onmouseenter = function() {{
                            const rect = tooltipIcon.getBoundingClientRect();
                            tooltip.style.left = (rect.right + 10) + 'px';
                            tooltip.style.top = (rect.top - (tooltip.offsetHeight / 2) + (rect.height / 2)) + 'px';
                        }};
                    }}
                }};
                window.initTooltip_{id}();
            ");
        }

        await base.OnAfterRenderAsync(firstRender);
    }
    

    /// <summary>
    /// Value is set locally first, so the next render passes the new date to DxDateEdit even before
    /// the parent re-binds it.
    /// </summary>
    private async void OnDateChanged(DateTime newValue)
    {
        Value = newValue;
        await ValueChanged.InvokeAsync(Value);
    }

    private void HandleTooltipClick(MouseEventArgs e)
    {
        // A click pins the tip open, also one that hover has already shown, and a second click
        // closes the pinned tip.
        showTooltip = tooltipTimer == null;
        StateHasChanged();

        if (showTooltip)
        {
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
            }
            tooltipTimer?.Dispose();
            // A one-shot timer, since the period is Infinite, hides the tip after 4000 ms. The
            // callback runs off the render thread, so it hides and clears through InvokeAsync,
            // and only while the timer (its own state) is still the current one.
            tooltipTimer = new Timer(timer => InvokeAsync(() =>
            {
                if (tooltipTimer != timer) return;
                showTooltip = false;
                tooltipTimer = null;
                StateHasChanged();
            }));
            tooltipTimer.Change(4000, Timeout.Infinite);
        }
        else
        {
            tooltipTimer?.Dispose();
            tooltipTimer = null;
        }
    }

    private async void ShowTooltip()
    {
        // Skips the work when the tip is already shown, which avoids a second render and a second
        // script call.
        if (!showTooltip)
        {
            showTooltip = true;
            StateHasChanged();
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                await JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
            }
        }
    }
    private void HideTooltip()
    {
        // Hides on mouse leave only while tooltipTimer is null, that is, while no click has
        // pinned the tip. A pinned tip is closed by its timer or another click.
        if (tooltipTimer == null)
        {
            showTooltip = false;
            StateHasChanged();
        }
    }
    public void Dispose()
    {
        // Disposing the timer stops its callback from running after the component is gone.
        tooltipTimer?.Dispose();
    }
    private static string GenerateGuid()
    {
        // Builds a 12-letter lowercase string. This keeps the id valid both in element ids and
        // inside the JavaScript function name.
        var random = new Random();
        return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
            .Select(s => s[random.Next(s.Length)]).ToArray());
    }
}
