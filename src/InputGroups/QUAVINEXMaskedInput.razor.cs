/*
 * Renders a DevExpress masked input inside a labelled div, with an optional "?" icon that shows
 * the InfoTooltip text. BuildRenderTree draws the wrapper and TooltipLabel, then calls Build to
 * render the base input inside it. The icon's click, hover-in and hover-out handlers change the
 * shared showTooltip flag and re-render, and the tooltip div's "show" class follows that flag.
 * After the first render, a script keyed by the random id places the tooltip beside the icon. A
 * click pins the tooltip, and a one-shot timer started by it hides the tooltip again after four
 * seconds.
 */
using Client.Components.General;
using System;
using System.Linq;
using System.Threading.Tasks;
using Client.Components.Models;
using Microsoft.AspNetCore.Components;
using Client.Components.Resources;
using Microsoft.Extensions.Localization;
using Client.Components.Utilities;
using Client.Services;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;

namespace Client.Components.InputGroups 
{
    public class QUAVINEXMaskedInput<TModel> : DxMaskedInput<TModel>, IDisposable
    {
        /// <summary>
        /// Added to every element this class emits, so styles scoped with this attribute also apply
        /// to the hand-built markup.
        /// </summary>
        private const string ScopeAttribute = "b-7gjikm8hcj";

        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; }
        [Parameter]
        public string DivCssClass { get; set; } = "col-3 align-items-center d-flex p-2";
        [Parameter]
        public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Inject] private LoadingManager LoadingManager { get; set; }
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public int? MaxCharacter { get; set; }
        [Parameter]
        public string InfoTooltip { get; set; }

        /// <summary>
        /// Builds an outer div holding TooltipLabel, then an inner relative div. The inner div
        /// holds the base input and, when InfoTooltip is set, the icon label and the tooltip div.
        /// Its relative positioning anchors the absolutely placed icon at the input's right edge.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", DivCssClass);
            builder.AddAttribute(2, "style", "position: relative;");
            builder.AddAttribute(3, ScopeAttribute);

            builder.OpenComponent<TooltipLabel>(4);
            builder.AddComponentParameter(5, "Label", Label);
            builder.AddComponentParameter(6, "LabelCssClass", LabelCssClass);
            builder.AddComponentParameter(7, "TooltipEnabled", true);
            builder.AddComponentParameter(8, "TooltipText", Label);
            builder.CloseComponent();
            builder.AddMarkupContent(9, "\r\n    ");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "style", "position: relative; width: 100%;");
            builder.AddAttribute(12, ScopeAttribute);
            builder.AddContent(13, new RenderFragment(Build));

            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                builder.OpenElement(14, "label");
                builder.AddAttribute(15, "class", "quavinex-floating-label");
                builder.AddAttribute(16, "style", "position: absolute; top: 50%; right: 10px; transform: translateY(-50%);");
                builder.AddAttribute(17, ScopeAttribute);

                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "tooltip-background");
                builder.AddAttribute(20, ScopeAttribute);

                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "tooltip-icon");
                // The icon and tooltip ids both end in id, so the placement script finds this
                // instance's elements and no other instance's.
                builder.AddAttribute(23, "id", "tooltip-icon-" + id);
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                // Stops the click from bubbling to onclick handlers on enclosing elements.
                builder.AddEventStopPropagationAttribute(25, "onclick", true);
                builder.AddAttribute(26, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltip));
                builder.AddAttribute(27, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltip));
                builder.AddAttribute(28, ScopeAttribute);
                builder.AddMarkupContent(29, "\r\n                            ?\r\n                        ");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "id", "tooltip-" + id);
                // The tooltip div is always present while InfoTooltip is set, and only its "show"
                // class follows showTooltip, so the script can always find it by id.
                builder.AddAttribute(32, "class", "global-tooltip " + (showTooltip ? "show" : ""));
                builder.AddAttribute(33, "style", "position: fixed; z-index: 999999;");
                builder.AddAttribute(34, ScopeAttribute);
                builder.AddContent(35, InfoTooltip);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        protected void Build(RenderTreeBuilder builder)
        {
            // The default classes are used only when no CssClass was supplied; a caller's class
            // replaces them entirely.
            base.CssClass = base.CssClass ?? "quavinex-text-input w-100";
            base.BuildRenderTree(builder);
        }

        [Parameter]
        public InputGroupType type { get; set; } = InputGroupType.Custom;
        /// <summary>
        /// Twelve random lowercase letters, for example "qwhzkcmaptro", giving this instance its
        /// own element ids and a suffix for its global script function name.
        /// </summary>
        private string id { get; set; } = GenerateGuid();
        private bool showTooltip = false;
        private System.Threading.Timer tooltipTimer;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Runs once, after the elements exist in the DOM. The script defines
            // window.initTooltip_{id}, which sets the icon's mouseenter handler (replacing, not
            // adding to, the one an earlier run set) to put the tooltip 10px to the right of the
            // icon and centre it vertically. For an icon with right 200, top 100 and height 20,
            // and a tooltip 40px high: left = 210px, top = 100 - 20 + 10 = 90px.
            if (firstRender && !string.IsNullOrEmpty(InfoTooltip))
            {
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

        private void HandleTooltipClick(MouseEventArgs e)
        {
            // A click pins the tooltip open, also one that hover-in has already shown, and a click
            // on a pinned tooltip closes it. Opening re-runs the placement script and starts the
            // auto-hide timer; closing disposes and clears the timer.
            showTooltip = tooltipTimer == null;
            StateHasChanged();

            if (showTooltip)
            {
                // Tooltip pozisyonunu güncelle
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }

                // 4 saniye sonra tooltip'i gizle
                tooltipTimer?.Dispose();
                // Timeout.Infinite makes the timer fire once. The callback runs off the render
                // thread, so it hides and clears through InvokeAsync, and only while the timer
                // (its own state) is still the current one.
                tooltipTimer = new System.Threading.Timer(timer => InvokeAsync(() =>
                {
                    if (tooltipTimer != timer) return;
                    showTooltip = false;
                    tooltipTimer = null;
                    StateHasChanged();
                }));
                tooltipTimer.Change(4000, System.Threading.Timeout.Infinite);
            }
            else
            {
                tooltipTimer?.Dispose();
                tooltipTimer = null;
            }
        }

        /// <summary>
        /// Hover-in acts only while the tooltip is hidden, so repeated mouseenter events neither
        /// re-render nor rerun the script.
        /// </summary>
        private async void ShowTooltip()
        {
            if (!showTooltip)  // Sadece gösterilmemişse göster
            {
                showTooltip = true;
                StateHasChanged();

                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    await JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }
            }
        }

        /// <summary>
        /// Hover-out hides the tooltip only while tooltipTimer is null; while a click has it
        /// pinned, hiding is left to that timer's callback or a second click.
        /// </summary>
        private void HideTooltip()
        {
            if (tooltipTimer == null)  // Timer varsa gizlemeyi otomatik yapacak
            {
                showTooltip = false;
                StateHasChanged();
            }
        }

        public void Dispose()
        {
            tooltipTimer?.Dispose();
        }

        private static string GenerateGuid()
        {
            Random random = new Random();
            return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}
