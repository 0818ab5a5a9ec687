/*
 * A masked text input that renders either a DevExpress date or time editor or the inherited masked
 * input, choosing by Type and by whether it sits in a grid. BuildRenderTree picks the editor and,
 * outside a grid, wraps it in a div with a label. For every type without a dedicated date or time
 * editor, Build rewrites mask, format, CSS and attribute parameters before delegating to the base
 * render. After the first render the instance registers itself with page script under its
 * generated id, so key presses come back through HandleKeyDown. That id is created once per
 * instance and shared by the element id, the label's for attribute, the tooltip lookup and the
 * script registration.
 */
using Client.Components.Models;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Input;
using KeyboardEventArgs = Microsoft.AspNetCore.Components.Web.KeyboardEventArgs;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
namespace Client.Components.InputGroups
{
    public class QUAVINEXFloatingInput<T> : DxMaskedInput<T>
    {
        [Inject]
        private IJSRuntime JS { get; set; }
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject]
        private PermissionManager permissionManager { get; set; }
        [Inject]
        private NavigationManager Navigation { get; set; }
        [Inject]
        private ShortcutManager ShortcutManager { get; set; }
        [Inject]
        private LoadingManager LoadingManager { get; set; }
        // Properties
        [Parameter]
        public string DivCssClass { get; set; } = "align-items-center d-flex form-floating p-2";

        [Parameter]
        public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";
        /// <summary>
        /// Rendered as the text of the label element, outside grid mode only.
        /// </summary>
        [Parameter]
        public string Label { get; set; }

        [Parameter]
        public string LabelTooltip { get; set; }

        /// <summary>
        /// When set, Build adds Bootstrap tooltip data attributes carrying this text to the masked
        /// input.
        /// </summary>
        [Parameter]
        public string InputTooltip { get; set; }

        /// <summary>
        /// Only has an effect together with InGrid, where it focuses the input after the first
        /// render.
        /// </summary>
        [Parameter]
        public bool OnLoadFocus { get; set; } = true;

        /// <summary>
        /// Grid mode drops the wrapping div and label, and Build uses the lighter "fs-6" default
        /// CSS class.
        /// </summary>
        [Parameter]
        public bool InGrid { get; set; } = false;

        /// <summary>
        /// Keys are matched by exact string equality against the key names passed to HandleKeyDown;
        /// the default list is empty, so no shortcuts fire.
        /// </summary>
        [Parameter]
        public List<string> Shortcuts { get; set; } = new();

        private ElementReference? referance { get; set; } = null;

        /// <summary>
        /// Parsed from the caller's Attributes in OnParametersSet and forwarded explicitly to the
        /// date and time editors, which do not receive this component's Attributes dictionary.
        /// </summary>
        protected int tabindex { get; set; }

        /// <summary>
        /// Receives a KeyboardEventArgs whose Key is the only field set.
        /// </summary>
        [Parameter]
        public EventCallback<KeyboardEventArgs> ShortcutPressed { get; set; }

        /// <summary>
        /// Two layouts share this method: outside a grid, an editor followed by a label inside a
        /// div; inside a grid, the bare editor, where only date types get a separate wrapper. Time
        /// types in grid mode fall through to Build, not to DxTimeEdit. Sequence numbers are fixed
        /// per call site, so each branch keeps stable frame positions across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!InGrid)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", DivCssClass);
                if (Type == InputGroupType.DateTime || Type == InputGroupType.Date)
                {
                    // The DateExpression lambda below points at this holder's tempProp instead of
                    // the caller's bound property; a new holder is created on every render.
                    var tempData = new TempDataHolder<T>(Value);
                    builder.OpenComponent<DxDateEdit<T>>(2);
                    builder.AddComponentParameter(3, "Attributes", new Dictionary<string, object>() { { "quavinex-on-focus-select-all-date", "true" }, { "tabindex", tabindex } });
                    builder.AddComponentParameter(4, "Mask", DateTime_Mask);
                    builder.AddComponentParameter(5, "CssClass", "d-flex " + (string.IsNullOrEmpty(CssClass) ? "quavinex-text-input p-2 form-control" : CssClass));
                    builder.AddComponentParameter(6, "Date", Value);
                    // Edits flow back through DateChanged, which updates this component's Value
                    // before raising ValueChanged.
                    builder.AddComponentParameter(7, "DateChanged", EventCallback.Factory.Create<T>(this, (T date) => DateChanged(date)));
                    builder.AddComponentParameter(8, "DateExpression", (Expression<Func<T>>)(() => tempData.tempProp));
                    builder.AddComponentParameter(9, "PickerDisplayMode", DatePickerDisplayMode.Calendar);
                    builder.AddComponentParameter(10, "ReadOnly", ReadOnly);
                    builder.AddAttribute(11, "MaskProperties", (RenderFragment)(maskBuilder =>
                    {
                        maskBuilder.OpenComponent<DxDateTimeMaskProperties>(12);
                        maskBuilder.AddComponentParameter(13, "CaretMode", MaskCaretMode.Advancing);
                        // Mask parsing uses the tr-TR culture regardless of the current thread
                        // culture.
                        maskBuilder.AddComponentParameter(14, "Culture", new CultureInfo("tr-TR"));
                        maskBuilder.CloseComponent();
                    }));
                    builder.CloseComponent();
                }
                else if (Type == InputGroupType.Time)
                {
                    var tempData = new TempDataHolder<T>(Value);
                    builder.OpenComponent<DxTimeEdit<T>>(15);
                    builder.AddComponentParameter(16, "Mask", DateTime_Mask);
                    // With the default DateTime_DisplayFormat "t", the editor, its display text
                    // and its scroll picker all use the standard short time pattern.
                    builder.AddComponentParameter(17, "Format", DateTime_DisplayFormat);
                    builder.AddComponentParameter(18, "DisplayFormat", DateTime_DisplayFormat);
                    builder.AddComponentParameter(19, "CssClass", "d-flex " + (string.IsNullOrEmpty(CssClass) ? "quavinex-text-input p-2 form-control" : CssClass));
                    builder.AddComponentParameter(20, "ScrollPickerFormat", DateTime_DisplayFormat);
                    builder.AddComponentParameter(21, "Time", Value);
                    builder.AddComponentParameter(22, "TimeChanged", EventCallback.Factory.Create<T>(this, (T date) => DateChanged(date)));
                    builder.AddComponentParameter(23, "TimeExpression", (Expression<Func<T>>)(() => tempData.tempProp));
                    builder.AddComponentParameter(24, "ReadOnly", ReadOnly);
                    builder.AddComponentParameter(25, "Attributes", new Dictionary<string, object>() { { "tabindex", tabindex } });
                    builder.CloseComponent();
                }
                else
                {
                    // Build configures the masked input's parameters for the current Type and then
                    // renders the inherited DxMaskedInput.
                    builder.AddContent(26, new RenderFragment(Build));
                }
                builder.OpenElement(27, "label");
                // Build also adds this id to the masked input's attributes, so the label points at
                // it.
                builder.AddAttribute(28, "for", id);
                builder.AddContent(29, Label);
                builder.CloseElement();
                builder.CloseElement();
                // Returning here keeps the grid-mode rendering below from being added as well.
                return;
            }
            if (Type == InputGroupType.DateTime || Type == InputGroupType.Date)
            {
                var tempData = new TempDataHolder<T>(Value);
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "w-100");
                // The value is exposed as a hover title on the wrapper, since grid mode renders no
                // label.
                builder.AddAttribute(32, "title", Value);
                builder.AddAttribute(33, "id", id);
                builder.OpenComponent<DxDateEdit<T>>(34);
                builder.AddComponentParameter(35, "Mask", DateTime_Mask);
                builder.AddComponentParameter(36, "CssClass", string.IsNullOrEmpty(CssClass) ? "quavinex-text-input p-2" : CssClass);
                builder.AddComponentParameter(37, "Date", Value);
                builder.AddComponentParameter(38, "DateChanged", EventCallback.Factory.Create<T>(this, (T date) => DateChanged(date)));
                builder.AddComponentParameter(39, "DateExpression", (Expression<Func<T>>)(() => tempData.tempProp));
                builder.AddComponentParameter(40, "PickerDisplayMode", DatePickerDisplayMode.Calendar);
                builder.AddComponentParameter(41, "ReadOnly", ReadOnly);
                builder.AddComponentParameter(42, "Attributes", new Dictionary<string, object>() { { "tabindex", tabindex } });
                builder.AddAttribute(43, "MaskProperties", (RenderFragment)(maskBuilder =>
                {
                    maskBuilder.OpenComponent<DxDateTimeMaskProperties>(44);
                    maskBuilder.AddComponentParameter(45, "CaretMode", MaskCaretMode.Advancing);
                    maskBuilder.AddComponentParameter(46, "Culture", new CultureInfo("tr-TR"));
                    maskBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
                return;
            }
            // In grid mode every type other than Date and DateTime renders the masked input with
            // no wrapper or label.
            builder.AddContent(47, new RenderFragment(Build));
        }

        /// <summary>
        /// Called from page script through the DotNetObjectReference registered in
        /// OnAfterRenderAsync. A key can both raise a shortcut and step a percentage. FocusAsync
        /// and ShortcutPressed are started without awaiting them.
        /// </summary>
        [JSInvokable]
        public void HandleKeyDown(string Key)
        {
            if (Shortcuts.Contains(Key))
            {
                KeyboardEventArgs e = new KeyboardEventArgs() { Key = Key };
                FocusAsync();
                ShortcutPressed.InvokeAsync(e);
            }
            //% ArrowUp ArrowDown
            if (Type == InputGroupType.Percentage)
            {
                try
                {
                    // A Value that cannot be converted to int throws here, and the empty catch
                    // leaves the value unchanged.
                    int yuzde = (int)(dynamic)Value;
                    if (Key == "ArrowUp")
                    {
                        // Steps are kept within 0 to 100: 100 with ArrowUp stays 100, and 0 with
                        // ArrowDown stays 0. A value outside the range, such as 150, is never
                        // stepped.
                        if (yuzde < 100 && yuzde >= 0)
                        {
                            yuzde = yuzde + 1;
                        }
                    }
                    else if (Key == "ArrowDown")
                    {
                        if (yuzde <= 100 && yuzde > 0)
                        {
                            yuzde = yuzde - 1;
                        }
                    }
                    // When no step happened, the method returns without raising ValueChanged or
                    // re-rendering.
                    if (yuzde == (int)(dynamic)Value)
                        return;
                    Value = (dynamic)yuzde;
                    ValueChanged.InvokeAsync(Value);
                    // The call arrives from script rather than from a Blazor event handler, so a
                    // re-render has to be requested explicitly.
                    StateHasChanged();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Wired as the masked input's TextChanged callback in Build. It ignores changedText and
        /// works from the current Value. When MaxCharacter is set and the type is not date or time,
        /// Value's string form is cut to MaxCharacter characters and converted back to T. For
        /// example, MaxCharacter 3 turns int 12345 into "123", which becomes 123. A null Value
        /// returns early without raising any event.
        /// </summary>
        protected void _TextChanged(string changedText)
        {
            try
            {
                var val = Value;
                if (val == null) return;
                if (Type != InputGroupType.Date && Type != InputGroupType.Time && Type != InputGroupType.DateTime)
                {
                    if (MaxCharacter != null)
                    {
                        string text = string.Concat(val.ToString().Take(MaxCharacter ?? 20));

                        if (typeof(T) == typeof(int))
                        {
                            if (Convert.ToInt64(Value) > int.MaxValue)
                            {
                                Value = (dynamic)Int32.MaxValue;
                            }
                            else
                            {
                                Value = (dynamic)Convert.ToInt32(text);
                            }
                        }
                        else if (typeof(T) == typeof(double))
                        {
                            Value = (dynamic)Convert.ToDouble(text);
                        }
                        else
                        {
                            Value = (dynamic)text;
                        }
                        if (ValueChanged.HasDelegate)
                        {
                            ValueChanged.InvokeAsync(Value);
                        }
                    }
                }
                // Callers receive Value's text after any truncation, not the raw changedText.
                if (TextChangedEvent.HasDelegate)
                {
                    TextChangedEvent.InvokeAsync(Value.ToString());
                }

            }
            catch (Exception e)
            {

            }

        }

        [Parameter]
        public EventCallback<string> TextChangedEvent { get; set; }

        /// <summary>
        /// On a dictionary, FirstOrDefault yields a default pair whose Value is null when the key
        /// is absent, so the fallback gives tabindex 0. Both the string "3" and the int 3 convert
        /// to 3, while a non-numeric value throws.
        /// </summary>
        protected override void OnParametersSet()
        {
            var tabindexValue = Attributes?.FirstOrDefault(l => l.Key == "tabindex").Value ?? "0";
            tabindex = Convert.ToInt32(tabindexValue);
            base.OnParametersSet();
        }

        /// <summary>
        /// Runs inside the render pass and assigns parameter properties such as Type, Mask,
        /// MaxCharacter, CssClass and Attributes on every render, so caller-supplied values can be
        /// replaced. For example, Custom becomes AllowAll the first time through.
        /// </summary>
        protected void Build(RenderTreeBuilder builder)
        {

            // Render text input for "AllowAll" type
            ShowValidationIcon = false;
            TextChanged = EventCallback.Factory.Create<string>(this, _TextChanged);
            if (Type == InputGroupType.Custom) Type = InputGroupType.AllowAll;
            if (Type == InputGroupType.Double)
            {
                // Digit counts are derived only when the caller set neither one. MaxCharacter 8
                // gives 6 digits before and 2 after the separator. MaxCharacter 2 or less, or no
                // MaxCharacter at all, gives 3 and 2.
                if (Double_AfterDecimalCharCount == null && Double_BeforeDecimalCharCount == null)
                {

                    if (MaxCharacter != null)
                    {
                        if (MaxCharacter > 2)
                        {
                            Double_BeforeDecimalCharCount = MaxCharacter - 2;
                            Double_AfterDecimalCharCount = 2;
                        }
                        else
                        {
                            Double_BeforeDecimalCharCount = 3;
                            Double_AfterDecimalCharCount = 2;
                        }
                    }
                }
                if (Double_AfterDecimalCharCount == null && Double_BeforeDecimalCharCount == null && MaxCharacter == null)
                {
                    // Aksi belirtilmediğinden 3+2 default alınır
                    Double_BeforeDecimalCharCount = 3;
                    Double_AfterDecimalCharCount = 2;
                }
            }
            if (Type == InputGroupType.DateTime || Type == InputGroupType.Date || Type == InputGroupType.Time)
            {
                // A null DateTime or DateTime? value is replaced by the current time locally;
                // ValueChanged is not raised for this.
                if (Value == null && (typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?)))
                {
                    Value = (T)(object)DateTime.Now;
                }
            }

            if (Type == InputGroupType.IntWithoutFormat)
            {
                // Render text input (numeric with no format)
                MaskMode = MaskMode.Numeric;
                Mask = "D";
            }
            // "N0" is the numeric format with group separators and no decimals, while the "D"
            // above gives plain digits.
            if (Type == InputGroupType.Int)
            {
                // Render text input (numeric with format)
                MaskMode = MaskMode.Numeric;
                Mask = "N0";
            }
            else if (Type == InputGroupType.Double)
            {
                // Render text input (decimal)

                if (Attributes == null) Attributes = new Dictionary<string, object>();
                // The marker attribute is added only when missing, so a caller-supplied value is
                // kept.
                if (!Attributes.ContainsKey("quavinex-on-focus-select-all")) Attributes.Add("quavinex-on-focus-select-all", true);
                MaskMode = MaskMode.Numeric;
                // With two decimals, both display format and mask become "N2".
                DisplayFormat = $"N{Double_AfterDecimalCharCount}";

                Mask = $"N{Double_AfterDecimalCharCount}";
            }
            else if (Type == InputGroupType.Percentage)
            {
                MaskMode = MaskMode.Numeric;

                Mask = NumericMask.Percentage;
            }
            else if (Type == InputGroupType.Currency)
            {
                MaskMode = MaskMode.Numeric;

                Mask = NumericMask.Currency;
            }
            else if (Type == InputGroupType.Date)
            {

                Mask = DateTimeMask.ShortDate;
                DisplayFormat = DateTimeMask.LongDate;
                ChildContent = maskBuilder =>
                {
                    maskBuilder.OpenComponent<DxDateTimeMaskProperties>(48);
                    maskBuilder.AddComponentParameter(49, "CaretMode", MaskCaretMode.Advancing);
                    maskBuilder.AddComponentParameter(50, "UpdateNextSectionOnCycleChange", true);
                    maskBuilder.CloseComponent();
                };
            }
            else if (Type == InputGroupType.Time)
            {
                Mask = DateTimeMask.ShortTime;
                DisplayFormat = DateTimeMask.ShortTime;
                ChildContent = maskBuilder =>
                {
                    maskBuilder.OpenComponent<DxDateTimeMaskProperties>(51);
                    maskBuilder.AddComponentParameter(52, "CaretMode", MaskCaretMode.Advancing);
                    maskBuilder.AddComponentParameter(53, "UpdateNextSectionOnCycleChange", true);
                    maskBuilder.CloseComponent();
                };
            }
            else if (Type == InputGroupType.DateTime)
            {
                Mask = DateTimeMask.ShortDateTime;
                DisplayFormat = DateTimeMask.LongDateTime;
                ChildContent = maskBuilder =>
                {
                    maskBuilder.OpenComponent<DxDateTimeMaskProperties>(54);
                    maskBuilder.AddComponentParameter(55, "CaretMode", MaskCaretMode.Advancing);
                    maskBuilder.AddComponentParameter(56, "UpdateNextSectionOnCycleChange", true);
                    maskBuilder.CloseComponent();
                };
            }
            else if (Type == InputGroupType.BelgeKod)
            {
                // Render text input (with format)
                string _mask = ".";
                // MaxCharacter is overwritten with BelgeKod_Length, so _TextChanged truncates to
                // the same limit. The default 20 yields ".{1,20}", meaning one to twenty
                // characters of any kind.
                MaxCharacter = BelgeKod_Length;
                _mask = _mask + "{1," + BelgeKod_Length + "}";
                MaskMode = MaskMode.RegEx;
                Mask = _mask;

            }
            else if (Type == InputGroupType.BelgeNo)
            {
                string _mask = ".";
                MaxCharacter = BelgeNo_Length;
                _mask = _mask + "{1," + BelgeNo_Length + "}";
                MaskMode = MaskMode.RegEx;
                Mask = _mask;
            }
            else if (Type == InputGroupType.StringWithoutSpace)
            {
                string _mask = @"\w";
                // Without MaxCharacter this allows one to twenty word characters, which excludes
                // spaces.
                _mask = _mask + "{1," + (MaxCharacter ?? 20) + "}";
                // Render text input (with format)
                MaskMode = MaskMode.RegEx;
                Mask = _mask;
            }
            else if (Type == InputGroupType.AllowAll)
            {
                // Render no mask
            }
            else if (Type == InputGroupType.Vkn)
            {
                // Render text input (with format)
                int maxlen = MaxCharacter ?? Vkn_Length;
                // A caller's MaxCharacter takes precedence over Vkn_Length. The winner is written
                // back, so the default 11 yields "[0-9]{1,11}?" and truncation at 11 characters.
                MaxCharacter = maxlen;
                string mask = "[0-9]{1," + maxlen + "}?";
                MaskMode = MaskMode.RegEx;
                Mask = mask;
            }
            else if (Type == InputGroupType.Tckn)
            {
                // Render text input (with format)
                int maxlen = MaxCharacter ?? Tckn_Length;
                // Same precedence as Vkn, with Tckn_Length as the fallback and no trailing lazy
                // quantifier.
                MaxCharacter = maxlen;
                string mask = "[0-9]{1," + maxlen + "}";
                MaskMode = MaskMode.RegEx;
                Mask = mask;
            }
            else if (Type == InputGroupType.Iban)
            {
                // Render text input (with format)
                string mask = "(TR)[0-9]{1,2} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,2}";
                MaskMode = MaskMode.RegEx;
                Mask = mask;
            }
            else if (Type == InputGroupType.TelefonNumarasi)
            {
                // Render text input (with format)
                string mask = "(0)?[0-9]{1,3}?[0-9]{1,3}?[0-9]{1,2}?[0-9]{1,2}?";
                MaskMode = MaskMode.RegEx;
                Mask = mask;
            }
            else if (Type == InputGroupType.PostaKodu)
            {
                // Render text input (with format)
                string mask = "\\d{5}?";
                MaskMode = MaskMode.RegEx;
                Mask = mask;
            }

            NullText = NullText ?? "";


            // The Contains check keeps repeated renders from appending "w-100" more than once.
            if (CssClass == null) { CssClass = InGrid ? "fs-6" : "quavinex-text-input w-100 form-control"; }
            else if (!CssClass.Contains("w-100")) { CssClass += " w-100"; }
            Attributes = Attributes ?? new();
            if (InputTooltip != null)
            {
                // TryAdd keeps any tooltip attributes the caller already supplied.
                Attributes.TryAdd("data-bs-toggle", "tooltip");
                Attributes.TryAdd("data-bs-placement", "top");
                Attributes.TryAdd("data-bs-title", InputTooltip);
            }
            if (!Attributes.ContainsKey("quavinex-id"))
            {
                Attributes.Add("quavinex-id", id);
            }
            // The same id is used as the label's for target and the tooltip lookup key.
            Attributes.TryAdd("id", id);
            try
            {
                // The script call is started without awaiting it and runs on every pass through
                // Build.
                _ = JS.InvokeVoidAsync("eval", $"var tooltip = new bootstrap.Tooltip(document.getElementById('{id}'))");
            }
            catch (Exception e)
            {
                throw e;
            }

            base.BuildRenderTree(builder);
        }

        /// <summary>
        /// Assigned once per instance at construction and kept for the component's lifetime.
        /// </summary>
        private string id { get; set; } = GenerateGuid();

        /// <summary>
        /// Work here happens on the first render only, once the element with this id exists. The
        /// instance is registered with window.handleInputKeyPress so that script can call
        /// HandleKeyDown. Date and time types also run the page's focus initialiser, and grid
        /// inputs with OnLoadFocus receive focus.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {

            if (firstRender)
            {
                await JS.InvokeAsync<object>("window.handleInputKeyPress", DotNetObjectReference.Create(this), id);

                if (Type == InputGroupType.Date || Type == InputGroupType.DateTime || Type == InputGroupType.Time)
                {
                    await JS.InvokeVoidAsync("window.InitalizeInputFocus");
                }
                // Focus on first input

                if (InGrid && OnLoadFocus)
                {
                    await FocusAsync();
                }
            }

            // The base class's after-render logic still runs on every render.
            await base.OnAfterRenderAsync(firstRender);
        }
        [Parameter]
        public InputGroupType Type { get; set; } = InputGroupType.Custom;

        [Parameter]
        public string Double_DecimalSeperator { get; set; } = ",";
        [Parameter]
        public bool RequiredField { get; set; } = false;
        /// <summary>
        /// Drives the Double digit defaults, the StringWithoutSpace length and the truncation in
        /// _TextChanged. Build overwrites it for BelgeKod, BelgeNo, Vkn and Tckn.
        /// </summary>
        [Parameter]
        public int? MaxCharacter { get; set; }

        [Parameter]
        public int Vkn_Length { get; set; } = 11;

        [Parameter]
        public int Tckn_Length { get; set; } = 11;

        [Parameter]
        public int? Double_BeforeDecimalCharCount { get; set; } = null;   // Sayının virgülden önceki basamak limiti
        [Parameter]
        public int? Double_AfterDecimalCharCount { get; set; } = null;    // Sayının virgülden sonraki basamak limiti
        [Parameter]
        public int BelgeKod_Length { get; set; } = 20;
        [Parameter]
        public int BelgeNo_Length { get; set; } = 20;
        [Parameter]
        public string DateTime_Mask { get; set; } = DateTimeMask.ShortDate;
        [Parameter]
        public string DateTime_DisplayFormat { get; set; } = "t";

        /// <summary>
        /// Value is updated before the event is raised, so a re-render before the parent responds
        /// still shows the new date; the callback is not awaited.
        /// </summary>
        protected void DateChanged(T newDate)
        {
            Value = newDate;
            ValueChanged.InvokeAsync(newDate);
        }

        /// <summary>
        /// Produces 12 letters drawn from a to z with a new Random per call, not a GUID-formatted
        /// string.
        /// </summary>
        private static string GenerateGuid()
        {
            var random = new Random();
            var chars = Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12).Select(s => s[random.Next(s.Length)]).ToArray();
            return new string(chars);
        }

    }
}
