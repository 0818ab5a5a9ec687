/*
 * Renders a telephone text box with a country-flag button, an empty country dropdown and an
 * optional floating label with a title-based help icon. The box keeps two forms of the number:
 * _displayValue holds whatever the user typed, while Value and ValueChanged carry only its digits.
 * OnParametersSet decides when a Value from the parent replaces the typed text, and HandleInput
 * updates both forms on every input event. After the first render, the global phoneInput.initAll
 * function is called once. Each element id embeds a fresh GUID, so several instances on one page
 * get distinct ids.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System.Linq.Expressions;

namespace Client.Components.InputGroups
{
    public class QUAVINEXPhoneInput : ComponentBase, IDisposable
    {
        [Parameter]
        public String DivCssClass { get; set; } = "align-items-center d-flex mb-2";

        [Parameter]
        public string? Label { get; set; }

        /// <summary>
        /// Holds digits only whenever it is set by HandleInput; a parent may still pass any string.
        /// </summary>
        [Parameter]
        public string? Value { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        [Parameter]
        public Expression<Func<string>> ValueExpression { get; set; } = default!;

        [Parameter]
        public String CssClass { get; set; } = String.Empty;

        /// <summary>
        /// Copied to the input's maxlength, so the browser counts every typed character, including
        /// spaces and signs, not just digits.
        /// </summary>
        [Parameter]
        public int MaxLength { get; set; } = 15;

        [Parameter]
        public String? InfoTooltip { get; set; } = null;

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        [Parameter]
        public string Placeholder { get; set; } = "telefon numarası giriniz";

        [Inject]
        private IJSRuntime JS { get; set; }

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
        /// The N format gives 32 hex digits with no hyphens. Each id is generated separately, so
        /// the five ids share no common suffix.
        /// </summary>
        private readonly string _inputId = $"quavinex-phone-{Guid.NewGuid():N}";
        private readonly string _flagButtonId = $"quavinex-phone-flag-{Guid.NewGuid():N}";
        private readonly string _selectedFlagId = $"quavinex-phone-selected-flag-{Guid.NewGuid():N}";
        private readonly string _countryDropdownId = $"quavinex-phone-dropdown-{Guid.NewGuid():N}";
        private readonly string _countryListId = $"quavinex-phone-country-list-{Guid.NewGuid():N}";

        /// <summary>
        /// The text exactly as typed, shown in the input; Value holds only its digits.
        /// </summary>
        private string _displayValue = String.Empty;
        /// <summary>
        /// Set on the first render, so the script call in OnAfterRenderAsync happens once per
        /// instance.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Keeps the typed text unless Value no longer matches it. If _displayValue is "(532) 111"
        /// and Value is "532111", the formatting stays. If the parent sends "999", the digits
        /// differ and the box shows "999". An empty Value or empty display always resets the
        /// display to Value, or to empty when Value is null.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (String.IsNullOrWhiteSpace(_displayValue) || String.IsNullOrWhiteSpace(Value) || Value != new string(_displayValue.Where(char.IsDigit).ToArray()))
            {
                _displayValue = Value ?? String.Empty;
            }

            base.OnParametersSet();
        }

        /// <summary>
        /// Both assignments happen before ValueChanged runs, so a parent that writes the value back
        /// gets a digit string matching the display. For example, typing "+90 532" shows "+90 532"
        /// and reports "90532"; a null event value becomes empty.
        /// </summary>
        private async Task HandleInput(ChangeEventArgs args)
        {
            var raw = args.Value?.ToString() ?? string.Empty;
            _displayValue = raw;

            var digitsOnly = new string(raw.Where(char.IsDigit).ToArray());
            Value = digitsOnly;
            await ValueChanged.InvokeAsync(digitsOnly);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // _initialized starts false, so the first render always passes this test; afterwards
            // both parts are false and the call is skipped.
            if (firstRender || !_initialized)
            {
                _initialized = true;
                await JS.InvokeVoidAsync("phoneInput.initAll");
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        public void Dispose()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", DivCssClass);
            __builder.AddAttribute(2, "b-uw5638fdap");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "d-flex align-items-center flex-grow-1 phone-input-container");
            __builder.AddAttribute(5, "b-uw5638fdap");
            // This class gives the flag button, dropdown and list no content or handlers; they are
            // reached only through their ids.
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "flag-dropdown-container position-relative me-2");
            __builder.AddAttribute(8, "b-uw5638fdap");
            __builder.OpenElement(9, "button");
            __builder.AddAttribute(10, "type", "button");
            __builder.AddAttribute(11, "id", _flagButtonId);
            __builder.AddAttribute(12, "class", "flag-button-clean btn p-1");
            __builder.AddAttribute(13, "b-uw5638fdap");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "id", _selectedFlagId);
            __builder.AddAttribute(16, "class", "flag-display");
            __builder.AddAttribute(17, "style", "width:20px; height:15px; background-size:cover;");
            __builder.AddAttribute(18, "b-uw5638fdap");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n            ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "id", _countryDropdownId);
            __builder.AddAttribute(22, "class", "country-dropdown position-absolute bg-white border rounded shadow-lg");
            // The dropdown starts hidden with display:none and scrolls after 200px of height.
            __builder.AddAttribute(23, "style", "display:none; top:100%; left:0; z-index:1000; max-width:300px; max-height:200px; overflow-y:auto;");
            __builder.AddAttribute(24, "b-uw5638fdap");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "id", _countryListId);
            __builder.AddAttribute(27, "class", "p-1");
            __builder.AddAttribute(28, "b-uw5638fdap");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\r\n\r\n        ");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "form-floating align-items-center d-flex pb-2 w-100");
            __builder.AddAttribute(32, "b-uw5638fdap");
            __builder.OpenElement(33, "input");
            __builder.AddAttribute(34, "id", _inputId);
            __builder.AddAttribute(35, "type", "tel");
            __builder.AddAttribute(36, "class", "form-control " + CssClass);
            __builder.AddAttribute(37, "value", _displayValue);
            // Fires on every keystroke rather than on change, keeping Value current while the user
            // types.
            __builder.AddAttribute(38, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, new System.Func<Microsoft.AspNetCore.Components.ChangeEventArgs, System.Threading.Tasks.Task>(HandleInput)));
            __builder.AddAttribute(39, "maxlength", MaxLength);
            __builder.AddAttribute(40, "placeholder", Placeholder);
            __builder.AddAttribute(41, "inputmode", "numeric");
            __builder.AddAttribute(42, "pattern", "[0-9]*");
            // Blazor drops the readonly attribute entirely when ReadOnly is false.
            __builder.AddAttribute(43, "readonly", ReadOnly);
            __builder.AddAttribute(44, "style", "height:2.5rem; width:100%; font-size:inherit; font-weight:500;");
            __builder.AddAttribute(45, "b-uw5638fdap");
            __builder.CloseElement();
            // The label and help icon need non-whitespace text; the icon shows InfoTooltip through
            // the browser's native title tooltip instead of a custom popup.
            if (!String.IsNullOrWhiteSpace(Label))
            {
                __builder.OpenElement(46, "label");
                __builder.AddAttribute(47, "class", "quavinex-floating-label");
                __builder.AddAttribute(48, "for", _inputId);
                __builder.AddAttribute(49, "b-uw5638fdap");
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "label-text");
                __builder.AddAttribute(52, "b-uw5638fdap");
                __builder.AddContent(53, Label);
                __builder.CloseElement();
                if (!String.IsNullOrWhiteSpace(InfoTooltip))
                {
                    __builder.OpenElement(54, "span");
                    __builder.AddAttribute(55, "class", "tooltip-background");
                    __builder.AddAttribute(56, "b-uw5638fdap");
                    __builder.OpenElement(57, "span");
                    __builder.AddAttribute(58, "class", "tooltip-icon");
                    __builder.AddAttribute(59, "title", InfoTooltip);
                    __builder.AddAttribute(60, "b-uw5638fdap");
                    __builder.AddContent(61, "?");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
