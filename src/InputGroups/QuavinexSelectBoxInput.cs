/*
 * Wraps the inherited select box in a positioned div and adds an optional floating label and an
 * info tooltip. It also puts an onkeydown handler into the inherited Attributes dictionary so that
 * F3 calls the inherited ClickedButton. BuildRenderTree places the base control through Build,
 * which first makes sure CssClass contains form-control, and then emits the label and tooltip
 * markup. Tooltip visibility is held in showTooltip and tooltipTimer: hovering toggles it, while a
 * click keeps it open for four seconds unless it is clicked again. A script defined after the
 * first render positions the fixed tooltip beside its icon.
 */
using DevExpress.Blazor;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System.Linq.Expressions;

namespace Client.Components.InputGroups
{
    /// <summary>
    /// Unlike the modern variant, TModel needs no parameterless constructor; it only has to be a
    /// reference type implementing the API model interface.
    /// </summary>
    public class QUAVINEXSelectBoxInput<TModel> : Client.Components.General.QuavinexSelectBox<TModel>, IDisposable where TModel : class, QUAVINEXModels.Interfaces.IBYMApiModel
    {
        /// <summary>
        /// Drives the show class on the tooltip div; hover, click and the timer callback all change
        /// it.
        /// </summary>
        bool showTooltip = false;
        bool tooltipOpenedByClick = false;
        /// <summary>
        /// Set only during a click-started countdown. While it is set, mouse-leave leaves the
        /// tooltip alone and the next click closes it.
        /// </summary>
        private System.Threading.Timer? tooltipTimer;

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", NewDivCssClass);
            __builder.AddAttribute(2, "style", "position: relative; width: 100%; margin-bottom:0.4rem; margin-top:0.4rem;");
            __builder.AddAttribute(3, "b-bau6mstmox");
            // Rendering the base control through a fragment lets Build fix CssClass right before
            // the base render.
            __builder.AddContent(4, (RenderFragment)(__builder2 =>
            {
                Build(__builder2);
            }));

            if (!string.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(5, "label");
                // The label targets the inherited Id, while the tooltip elements below use this
                // component's own id.
                __builder.AddAttribute(6, "for", Id);
                __builder.AddAttribute(7, "class", "quavinex-floating-label");
                __builder.AddEventStopPropagationAttribute(8, "onclick", false);
                __builder.AddAttribute(9, "b-bau6mstmox");
                __builder.OpenElement(10, "span");
                __builder.AddAttribute(11, "class", "label-text");
                __builder.AddAttribute(12, "b-bau6mstmox");
                __builder.AddContent(13, Label);
                __builder.CloseElement();

                // The icon requires both Label and InfoTooltip, whereas the tooltip div further
                // down needs only InfoTooltip.
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    __builder.AddMarkupContent(14, "<div class=\"tooltip-white-layer\" b-bau6mstmox></div>\r\n                ");
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "class", "tooltip-background");
                    __builder.AddAttribute(17, "b-bau6mstmox");
                    __builder.OpenElement(18, "span");
                    __builder.AddAttribute(19, "class", "tooltip-icon");
                    __builder.AddAttribute(20, "id", "tooltip-icon-" + id);
                    __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                    // Prevents the icon click from bubbling to the label and outer elements.
                    __builder.AddEventStopPropagationAttribute(22, "onclick", true);
                    __builder.AddAttribute(23, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltipHandler));
                    __builder.AddAttribute(24, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltipHandler));
                    __builder.AddAttribute(25, "b-bau6mstmox");
                    __builder.AddMarkupContent(26, "\r\n                        ?\r\n                    ");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Uses fixed positioning with a very high z-index; the script from OnAfterRenderAsync
            // sets its left and top.
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                __builder.OpenElement(27, "div");
                __builder.AddAttribute(28, "id", "tooltip-" + id);
                __builder.AddAttribute(29, "class", "global-tooltip " + (
                    showTooltip ? "show" : ""
                ));
                __builder.AddAttribute(30, "style", "position: fixed; z-index: 999999;");
                __builder.AddAttribute(31, "b-bau6mstmox");
                __builder.AddContent(32, InfoTooltip);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        [Parameter]
        public String DivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";

        [Parameter]
        public String NewDivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";

        [Parameter]
        public String LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";

        [Parameter]
        public String? Label { get; set; }

        [Parameter]
        public String? InfoTooltip { get; set; }

        [Parameter]
        public String? LabelFor { get; set; }

        [Parameter]
        public String? TooltipForInputText { get; set; }

        [Parameter]
        public bool? TooltipForInput { get; set; } = false;

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Twelve random lowercase letters per instance. They appear in element ids and in the
        /// window function name, so they must remain JavaScript-identifier characters.
        /// </summary>
        private string id { get; set; } = GenerateGuid();

        [Inject]
        private IStringLocalizer<Client.Components.Resources.Resource>? Localizer { get; set; }

        [Inject]
        private Client.Components.Utilities.PermissionManager permissionManager { get; set; }

        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private Client.Components.Utilities.ShortcutManager ShortcutManager { get; set; }


        [Inject]
        private Client.Services.LoadingManager LoadingManager { get; set; }

        /// <summary>
        /// Works on a copy of Attributes so the parent's dictionary is not changed. Any onkeydown
        /// already present is overwritten by HandleKeyDown.
        /// </summary>
        protected override void OnInitialized()
        {
            // Mevcut Attributes'i koru ve onkeydown eventini ekle
            var attrs = Attributes != null
                ? new Dictionary<string, object>(Attributes)
                : new Dictionary<string, object>();

            attrs["onkeydown"] = EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown);

            Attributes = attrs;
            base.OnInitialized();
        }

        protected override void OnParametersSet()
        {
            // Reached only if a parent explicitly passes an empty or null class, since the default
            // is non-empty. Without a Label the result is "align-items-center d-flex pb-2 w-100 ".
            if (string.IsNullOrEmpty(NewDivCssClass))
            {
                NewDivCssClass = (string.IsNullOrEmpty(Label) ? "" : " form-floating ") + "align-items-center d-flex pb-2 w-100 ";
            }

            base.OnParametersSet();
        }

        /// <summary>
        /// Appends form-control to CssClass only when that substring is missing, so re-rendering
        /// never duplicates it. A null class becomes "quavinex-text-input form-control". Unlike the
        /// modern variant, d-flex is not added.
        /// </summary>
        protected void Build(RenderTreeBuilder builder)
        {

            CssClass ??= "quavinex-text-input";
            if (!CssClass.Contains("form-control"))
            {
                CssClass += " form-control";
            }

            base.BuildRenderTree(builder);
            return;

        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {


            // Runs only on the first render and only with InfoTooltip set. The defined function
            // places the tooltip 10px to the icon's right and aligns their vertical centres. For
            // example, an icon at top 50 with height 30 and a tooltip 60px tall gives top 50 - 30
            // + 15 = 35px.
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

        /// <summary>
        /// Only F3 is handled; every other key is ignored here and is left to whatever the base
        /// control does.
        /// </summary>
        protected async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "F3")
            {
                await ClickedButton();
            }
        }

        /// <summary>
        /// Decides from tooltipTimer whether this click opens or closes. Opening starts a 4000 ms
        /// countdown; closing disposes the countdown. Clicking a tooltip that hover already opened
        /// starts a countdown rather than closing it.
        /// </summary>
        private void HandleTooltipClick(MouseEventArgs e)
        {
            showTooltip = tooltipTimer == null;
            StateHasChanged();

            if (showTooltip)
            {

                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Fire-and-forget call; it rebinds the positioning handler when both elements
                    // exist.
                    JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }

                tooltipTimer?.Dispose();
                // With this constructor the timer object is its own callback state, which the
                // identity check compares against the current field. That makes callbacks from a
                // disposed or replaced timer do nothing.
                tooltipTimer = new System.Threading.Timer(timer => InvokeAsync(() =>
                {
                    if (tooltipTimer != timer) return;
                    showTooltip = false;
                    tooltipTimer = null;
                    StateHasChanged();
                }));
                // A single firing after four seconds, with periodic repeats disabled.
                tooltipTimer.Change(4000, Timeout.Infinite);
            }
            else
            {

                tooltipTimer?.Dispose();
                tooltipTimer = null;
            }
        }

        /// <summary>
        /// Acts only when the tooltip is hidden, so repeated mouse-enter events do not rerun the
        /// script.
        /// </summary>
        private async void ShowTooltipHandler()
        {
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

        /// <summary>
        /// While a click countdown runs, leaving the icon has no effect, and the timer callback
        /// does the hiding.
        /// </summary>
        private void HideTooltipHandler()
        {
            if (tooltipTimer == null)
            {
                showTooltip = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Builds 12 characters, each picked at random from the 26 lowercase letters.
        /// </summary>
        private static string GenerateGuid()
        {
            var random = new System.Random();
            const string chars = "abcdefghijklmnopqrstuvwxyz";
            return new string(Enumerable.Repeat(chars, 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Disposes a countdown that is still pending at teardown.
        /// </summary>
        public void Dispose()
        {
            tooltipTimer?.Dispose();
        }
    }
}
