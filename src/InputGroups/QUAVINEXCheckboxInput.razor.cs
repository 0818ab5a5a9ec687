/*
 * Renders a checkbox with an optional label, an info tooltip icon and a floating tooltip, and
 * exposes one checked state through bool, int?, short? and byte? parameters. Every typed parameter
 * reads and writes the private _value, and a user change flows from CheckboxChanged out through
 * the matching callbacks. The tooltip is driven by showTooltip: hover shows it, mouse-leave hides
 * it, and a click pins it for four seconds via tooltipTimer. After the first render, a
 * per-instance JavaScript function placed on window positions the tooltip next to the icon, and
 * later shows call it again.
 */
using Client.Components.Utilities;
using Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Microsoft.JSInterop;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Client.Components.Resources;

namespace Client.Components.InputGroups
{
    /// <summary>
    /// Checkbox input
    /// </summary>
    public class QUAVINEXCheckboxInput : ComponentBase, IDisposable
    
    {
        #region Inject
        [Inject]
        private IJSRuntime JS { get; set; }

        [Inject()]
        private IStringLocalizer<Resource> Localizer { get; set; }



        [Inject]
        private PermissionManager permissionManager { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }

        [Inject]
        private ShortcutManager ShortcutManager { get; set; }
        #endregion

        #region parameters
        [Inject] private LoadingManager LoadingManager { get; set; }

        /// <summary>
        /// Id 
        /// </summary>
        private string id { get; set; } = GenerateGuid();

        /// <summary>
        /// Texto 
        /// </summary>
        [Parameter] public string Label { get; set; }

        /// <summary>
        /// inputgroup class
        /// </summary>
        [Parameter] public string DivCssClass { get; set; } = "align-items-center d-flex p-2";

        /// <summary>
        /// Texto class
        /// </summary>
        [Parameter] public string LabelCssClass { get; set; } = "text-start quavinex-default-input-text me-3";

        /// <summary>
        /// input class
        /// </summary>
        [Parameter] public string CheckboxCssClass { get; set; } = "form-check w-20px";

        /// <summary>
        /// Solo lectura
        /// </summary>
        [Parameter] public bool ReadOnly { get; set; } = false;


        /// <summary>
        /// Tooltip 
        /// </summary>
        //---------------------------------------------------
        [Parameter] public string InfoTooltip { get; set; }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public bool CheckboxValue
        {
            // All typed parameters share _value, so the bool, int, short and byte bindings always
            // agree. If a parent binds more than one, whichever setter is applied last decides the
            // state.
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public EventCallback<bool> CheckboxValueChanged { get; set; }
        //---------------------------------------------------

        /// <summary>
        /// Change event value
        /// </summary>
        [Parameter]
        public EventCallback<bool> ValueChanged { get; set; }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public int? CheckboxValueInt
        {
            get { return _value ? 1:0; }
            // Only exactly 1 checks the box. Null, 0 or 2 all clear it, and the getter only ever
            // returns 0 or 1, never null.
            set { _value =   value==1 ? true : false; }
        }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter] public EventCallback<int?> CheckboxValueIntChanged { get; set; }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public short? CheckboxValueShort
        {
            get { return (short)(_value ? 1 : 0); }
            // The cast to int? makes a null short compare unequal to 1, which yields false. A
            // short of 1 yields true.
            set { _value = (int?)value == 1 ? true : false; }
        }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public EventCallback<short?> CheckboxValueShortChanged { get; set; }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter]
        public byte? CheckboxValueByte
        {
            get { return (byte)(_value ? 1 : 0); }
            // This follows the same rule as the short setter: byte 1 checks the box, and null or
            // any other byte clears it.
            set { _value = (int?)value == 1 ? true : false; }
        }

        /// <summary>
        ///  Checkbox values
        /// </summary>
        //---------------------------------------------------
        [Parameter] public EventCallback<byte?> CheckboxValueByteChanged { get; set; }



        #endregion parameters


        #region Initialization

        // ---------------------------------------------------
        // OnAfterRenderAsync
        // ---------------------------------------------------

        // Tooltip state
        private bool showTooltip = false;
        /// <summary>
        /// This is the one-shot timer created by a click. While it is non-null, HideTooltip ignores
        /// mouse-leave. A second click or its own callback disposes and clears it; Dispose
        /// disposes it.
        /// </summary>
        private Timer tooltipTimer;

        /// <summary>
        /// Render
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", DivCssClass + " quavinex-checkbox-container");
            // Relative positioning gives the container its own positioning context.
            __builder.AddAttribute(2, "style", "position: relative;");
            __builder.AddAttribute(3, "b-wzcr21660v");
            // The tooltip icon sits inside the label, so a tooltip with an empty Label shows no
            // icon to open it.
            if (!String.IsNullOrEmpty(Label))
            {
                __builder.OpenElement(4, "label");
                // The for attribute points at the input's generated id, tying the label to this
                // instance's checkbox.
                __builder.AddAttribute(5, "for", id);
                __builder.AddAttribute(6, "class", "quavinex-checkbox-label");
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 7, "onclick", false);
                __builder.AddAttribute(8, "b-wzcr21660v");
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "label-text");
                __builder.AddAttribute(11, "b-wzcr21660v");
                __builder.AddContent(12, Label);
                __builder.CloseElement();
                if (!String.IsNullOrEmpty(InfoTooltip))
                {
                    __builder.OpenElement(13, "div");
                    __builder.AddAttribute(14, "class", "tooltip-background");
                    __builder.AddAttribute(15, "b-wzcr21660v");
                    __builder.OpenElement(16, "span");
                    __builder.AddAttribute(17, "class", "tooltip-icon");
                    __builder.AddAttribute(18, "id", "tooltip-icon-" + id);
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(HandleTooltipClick)));
                    // Stops the icon's click from propagating past the icon to the label's
                    // handlers.
                    Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 20, "onclick", true);
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(21, "onmouseenter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(ShowTooltip)));
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(22, "onmouseleave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(HideTooltip)));
                    __builder.AddAttribute(23, "b-wzcr21660v");
                    __builder.AddMarkupContent(24, "\r\n                        ?\r\n                    ");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(25, "input");
            // ReadOnly is rendered as the disabled attribute. Blazor omits a false boolean
            // attribute, so the box stays editable by default.
            __builder.AddAttribute(26, "disabled", ReadOnly);
            // For a checkbox input, Blazor delivers ChangeEventArgs.Value as a bool, which
            // CheckboxChanged casts directly.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(27, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.ChangeEventArgs>(CheckboxChanged)));
            __builder.AddAttribute(28, "checked", _value);
            __builder.AddAttribute(29, "class", CheckboxCssClass);
            __builder.AddAttribute(30, "type", "checkbox");
            __builder.AddAttribute(31, "name", id);
            __builder.AddAttribute(32, "id", id);
            __builder.AddAttribute(33, "b-wzcr21660v");
            __builder.CloseElement();
            // The tooltip div stays in the DOM while InfoTooltip is set, and only its "show" class
            // follows showTooltip, so the script finds it after the first render. Fixed positioning
            // matches the viewport coordinates that getBoundingClientRect returns in the script,
            // and the large z-index keeps it above surrounding content.
            if (!String.IsNullOrEmpty(InfoTooltip))
            {
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "id", "tooltip-" + id);
                __builder.AddAttribute(36, "class", "global-tooltip " + (showTooltip ? "show" : ""));
                __builder.AddAttribute(37, "style", "position: fixed; z-index: 999999;");
                __builder.AddAttribute(38, "b-wzcr21660v");
                __builder.AddContent(39, InfoTooltip);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // Re-derives CheckboxValue from the byte or int getters, which are themselves
                // computed from _value. Then StateHasChanged re-renders with the result.
                if (CheckboxValueByte != null)
                {
                    CheckboxValue = CheckboxValueByte == 1 ? true : false;
                }
                else if (CheckboxValueInt != null)
                {
                    CheckboxValue = CheckboxValueInt == 1 ? true : false;
                }
                StateHasChanged();

                // Inicializar tooltip después del primer renderizado
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Defines window.initTooltip_{id} and runs it once. The generated id makes the
                    // name unique per instance. The mouseenter handler is set only when both the
                    // icon and the tooltip div are found, and each run replaces the handler of an
                    // earlier run rather than adding another. Example: icon rect right 200, top
                    // 100, height 20 and tooltip height 40 give left 210px and top 100 − 20 + 10 =
                    // 90px, which centres the tooltip vertically on the icon.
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
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Writes the new state into _value first. It then raises CheckboxValueChanged,
        /// CheckboxValueIntChanged, CheckboxValueByteChanged and CheckboxValueShortChanged in that
        /// order, each carrying the same state as true, 1, 1 or 1. ValueChanged is raised last, and
        /// only when a handler is bound.
        /// </summary>
        private async void CheckboxChanged(ChangeEventArgs e)
        {
            CheckboxValue = (bool)(e.Value);
            await CheckboxValueChanged.InvokeAsync(CheckboxValue);
            CheckboxValueInt = _value ? 1 : 0;
            await CheckboxValueIntChanged.InvokeAsync(CheckboxValueInt);
            CheckboxValueByte = (byte)(_value ? 1 : 0);
            await CheckboxValueByteChanged.InvokeAsync(CheckboxValueByte);
            CheckboxValueShort = (short)(_value ? 1 : 0);
            await CheckboxValueShortChanged.InvokeAsync(CheckboxValueShort);

            if (ValueChanged.HasDelegate)
            {
                ValueChanged.InvokeAsync(CheckboxValue);
            }
        }

        // ---------------------------------------------------
        // Métodos para el tooltip
        private void HandleTooltipClick(MouseEventArgs e)
        {
            // Each click flips the pinned state: a first click pins the tooltip, also one that
            // hover has already shown, and a second one hides it.
            showTooltip = tooltipTimer == null;
            StateHasChanged();

            if (showTooltip)
            {
                // Se muestra por 4 segundos automáticamente
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Reinicializar posición del tooltip
                    JS.InvokeVoidAsync("eval", $@"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }

                // Disposing any earlier timer keeps callbacks from stacking.
                tooltipTimer?.Dispose();
                // A due time of 4000 ms with a period of Timeout.Infinite fires the callback once.
                // Because it runs on a thread-pool thread, it hides and clears through InvokeAsync,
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
                // The second click hides the tooltip at once and cancels and clears the pending
                // auto-hide, so mouse-leave hides a later hover's tooltip again.
                tooltipTimer?.Dispose();
                tooltipTimer = null;
            }
        }

        // ---------------------------------------------------
        private async void ShowTooltip()
        {
            // This guard keeps repeated mouse-enter events on a visible tooltip from re-rendering
            // and re-running the script.
            if (!showTooltip)
            {
                showTooltip = true;
                StateHasChanged();

                // Reinicializar posición del tooltip
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    await JS.InvokeVoidAsync("eval", $@"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }
            }
        }


        private void HideTooltip()
        {
            // Hover-only display, while no click has pinned it with a timer, closes on
            // mouse-leave. A pinned tooltip is left to the timer or a click.
            if (tooltipTimer == null) // Solo se oculta si no está fijado
            {
                showTooltip = false;
                StateHasChanged();
            }
        }

        public void Dispose()
        {
            // Stops a pending timer so its callback does not call StateHasChanged on a disposed
            // component.
            tooltipTimer?.Dispose();
        }


        #endregion

        #region Binding

        /// <summary>
        /// This is the single source of the checked state. The checked attribute and every typed
        /// getter read from it.
        /// </summary>
        private bool _value { get; set; }
        
        /// <summary>
        /// Builds the instance id from 12 random lowercase letters. The id serves as the input's id
        /// and name and prefixes the tooltip element ids. Letters only keep it valid inside the
        /// JavaScript function name initTooltip_{id}.
        /// </summary>
        private static string GenerateGuid()
        {
            var random = new Random();
            return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
        #endregion
    }
}
