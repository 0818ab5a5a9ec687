/*
 * Renders a DevExpress memo in one of two layouts. When InGrid is set, it is drawn bare inside a
 * div; otherwise it gets a floating label and an optional "?" icon whose InfoTooltip text appears
 * on hover or click. OnParametersSet fills in defaults and wraps TextChanged, so TextChangedEvent
 * also receives every text change. Clicking the label focuses the textarea through script, which
 * finds it via the wrapper div carrying the instance's random id. The click and hover handlers
 * share one showTooltip flag, a script defined after the first render positions the tooltip, and a
 * click pins it with a one-shot timer that hides it after four seconds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Timer = System.Threading.Timer;

namespace Client.Components.InputGroups
{
    public class QUAVINEXMemo : DxMemo, IDisposable
    {
        private const string ScopeAttribute = "b-0xi64fgxd7";

        [Parameter] public string Label { get; set; }
        [Parameter] public string InfoTooltip { get; set; }
        [Parameter] public bool InGrid { get; set; }
        /// <summary>
        /// An extra listener for text changes, awaited after any TextChanged handler the caller
        /// bound.
        /// </summary>
        [Parameter] public EventCallback<string> TextChangedEvent { get; set; }

        [Inject] private IJSRuntime JS { get; set; } = null!;
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; } = null!;
        [Inject] private PermissionManager permissionManager { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private ShortcutManager ShortcutManager { get; set; } = null!;
        [Inject] private LoadingManager LoadingManager { get; set; } = null!;

        /// <summary>
        /// Twelve random lowercase letters, used as the wrapper div's id, as the suffix of the icon
        /// and tooltip ids, and in the global script function name.
        /// </summary>
        private string id { get; set; } = GenerateGuid();
        private bool showTooltip = false;
        private Timer tooltipTimer;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // In a grid, only the input is drawn, inside a full-width div; no label, icon or
            // tooltip markup is emitted even when Label or InfoTooltip is set. This branch uses
            // sequence numbers 37 to 41, distinct from the other branch's, so the renderer never
            // matches elements across the two layouts.
            if (InGrid)
            {
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "w-100");
                builder.AddAttribute(39, "id", id);
                builder.AddAttribute(40, ScopeAttribute);
                builder.AddContent(41, new RenderFragment(Build));
                builder.CloseElement();
                return;
            }

            builder.OpenElement(0, "div");
            // has-label is added only when Label is non-empty; for example, Label "Notes" gives
            // "quavinex-memo-container has-label".
            builder.AddAttribute(1, "class", "quavinex-memo-container " + (string.IsNullOrEmpty(Label) ? "" : "has-label"));
            builder.AddAttribute(2, "style", "position: relative; width: 100%; margin-bottom:0.4rem; margin-top:0.4rem;");
            builder.AddAttribute(3, ScopeAttribute);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "class", "quavinex-memo-wrapper");
            builder.AddAttribute(7, ScopeAttribute);
            builder.AddContent(8, new RenderFragment(Build));
            builder.CloseElement();

            if (!string.IsNullOrEmpty(Label))
            {
                builder.OpenElement(9, "label");
                builder.AddAttribute(10, "for", id);
                builder.AddAttribute(11, "class", "quavinex-floating-label");
                // Clicking anywhere on the label focuses the textarea, and stopping propagation
                // keeps the click from reaching enclosing handlers.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLabelClick));
                builder.AddEventStopPropagationAttribute(13, "onclick", true);
                builder.AddAttribute(14, ScopeAttribute);

                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "label-text");
                builder.AddAttribute(17, ScopeAttribute);
                builder.AddContent(18, Label);
                builder.CloseElement();

                // The icon sits inside the label, so it appears only when both Label and
                // InfoTooltip are set. Its own click stops propagation, so it toggles the tooltip
                // without also focusing the input.
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "tooltip-background");
                    builder.AddAttribute(21, ScopeAttribute);

                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "tooltip-icon");
                    builder.AddAttribute(24, "id", "tooltip-icon-" + id);
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                    builder.AddEventStopPropagationAttribute(26, "onclick", true);
                    builder.AddAttribute(27, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltip));
                    builder.AddAttribute(28, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltip));
                    builder.AddAttribute(29, ScopeAttribute);
                    builder.AddMarkupContent(30, "\r\n                            ?\r\n                        ");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Rendered whenever InfoTooltip is set, independent of Label. Fixed positioning lets
            // the script place it in viewport coordinates beside the icon.
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "id", "tooltip-" + id);
                builder.AddAttribute(33, "class", "global-tooltip " + (showTooltip ? "show" : ""));
                builder.AddAttribute(34, "style", "position: fixed; z-index: 999999;");
                builder.AddAttribute(35, ScopeAttribute);
                builder.AddContent(36, InfoTooltip);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private EventCallback<string> wrappedTextChanged;

        protected override void OnParametersSet()
        {
            // A null NullText becomes an empty string before the base class uses it.
            NullText = NullText ?? "";

            // A null CssClass becomes "fs-6" in a grid or "w-100 form-control" otherwise. A
            // supplied class gains " w-100" unless it already contains it; for example, "my-memo"
            // becomes "my-memo w-100".
            if (CssClass == null)
            {
                CssClass = InGrid ? "fs-6" : "w-100 form-control";
            }
            else if (!CssClass.Contains("w-100"))
            {
                CssClass += " w-100";
            }

            // Captures the handler the caller bound, then replaces TextChanged with one that
            // awaits that handler first and TextChangedEvent second. Either handler may be absent
            // and is then skipped. A TextChanged that is still the wrapper is not wrapped again.
            if (wrappedTextChanged.HasDelegate && TextChanged.Equals(wrappedTextChanged))
            {
                base.OnParametersSet();
                return;
            }
            var originalTextChanged = TextChanged;
            TextChanged = wrappedTextChanged = EventCallback.Factory.Create<string>(this, async (text) =>
            {
                if (originalTextChanged.HasDelegate)
                {
                    await originalTextChanged.InvokeAsync(text);
                }
                if (TextChangedEvent.HasDelegate)
                {
                    await TextChangedEvent.InvokeAsync(text);
                }
            });

            base.OnParametersSet();
        }

        /// <summary>
        /// Renders the base memo's own markup; it is passed as a RenderFragment so it lands inside
        /// the wrapper div.
        /// </summary>
        protected void Build(RenderTreeBuilder builder)
        {
            base.BuildRenderTree(builder);
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Defines and runs window.initTooltip_{id} once, after the first render. Its null
            // check on both elements covers the InGrid layout, where InfoTooltip may be set but no
            // icon is drawn. Each call sets the icon's one mouseenter handler, replacing the one an
            // earlier call set, which sets left to the icon's right edge plus 10px and centres the
            // tooltip vertically. For example, an icon with top 50 and height 24, and a tooltip
            // 30px high, gives top = 50 - 15 + 12 = 47px.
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

        private async Task HandleLabelClick(MouseEventArgs e)
        {
            await FocusInputAsync();
        }

        /// <summary>
        /// Looks up the wrapper div by id and focuses the first textarea inside it. If the wrapper
        /// or the textarea is missing, nothing happens, and any script error is caught and ignored.
        /// </summary>
        private async Task FocusInputAsync()
        {
            try
            {
                await JS.InvokeVoidAsync("eval", $@"
                (() => {{
                    let wrapper = document.getElementById('{id}');
                    if (wrapper) {{
                        let actualInput = wrapper.querySelector('textarea');
                        if (actualInput) {{
                            actualInput.focus();
                        }}
                    }}
                }})();
            ");
            }
            catch (Exception)
            {
                // JS hata durumunda sessizce geç
            }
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
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }

                tooltipTimer?.Dispose();
                // The timer is started on every open and fires once after 4000 ms. The callback runs
                // on a thread-pool thread, so it hides and clears through InvokeAsync, and only
                // while the timer (its own state) is still the current one.
                tooltipTimer = new Timer(timer => InvokeAsync(() =>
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

        private async void ShowTooltip()
        {
            // Acts only while the tooltip is hidden, so repeated hover-ins neither re-render nor
            // rerun the script.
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
            // Hover-out hides the tooltip only while no timer exists; while a click has it pinned,
            // hiding is left to the timer's callback or a second click.
            if (tooltipTimer == null)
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
            // Picks 12 letters from a to z with a new Random on each call. Using only letters
            // keeps the result valid inside the JavaScript function name.
            var random = new Random();
            return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}
