/*
 * Wraps the DevExpress masked input in a Blazor component that, depending on `Type`, `InGrid` and
 * `Password`, renders a date editor, a time editor, a password text box or the base masked input
 * with a mask chosen for the type. Outside a grid, the editor sits in a clickable container with
 * an optional floating label and an info tooltip. `OnParametersSet` normalizes CSS, tabindex and
 * maxlength and routes text edits to `_TextChanged`. `BuildRenderTree` picks the editor and
 * delegates to `Build`, which sets the mask and clamps numeric values before calling the base
 * renderer. After the first render, JS interop registers a tooltip positioning script and hands a
 * .NET reference and the random `id` to a window function, so that script can call
 * `HandleKeyDown`. Each value change is made by assigning `Value` and then invoking
 * `ValueChanged`.
 */
using Client.Components.InputGroups;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Timers;




namespace Client.Components.InputGroups
{
    /// <summary>
    /// Generic over the bound value type `T`; the numeric clamping and conversion code only acts
    /// when `T` is int, double, their nullable forms, DateTime or string.
    /// </summary>
    public class QUAVINEXInput<T> : DxMaskedInput<T>, IDisposable
    {

        #region Parameters With Default Value

        [Parameter]
        public string DivCssClass { get; set; } = $"align-items-center d-flex form-floating pb-2 w-100";
        [Parameter]
        public string LabelCssClass { get; set; } = $"col-4 text-start quavinex-default-input-text me-3";

        #endregion



        #region Parameters

        /// <summary>
        /// When non-empty, a label is rendered, the container gets `form-floating`, and the default
        /// `CssClass` drops the extra `p-1` padding.
        /// </summary>
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public string LabelTooltip { get; set; }
        [Parameter]
        public string InputTooltip { get; set; }
        /// <summary>
        /// When non-empty, a "?" icon is added inside the label and a fixed-position tooltip div is
        /// added to the container, and a positioning script is registered on first render. The icon
        /// only appears when `Label` is also set, but the tooltip div does not depend on `Label`.
        /// </summary>
        [Parameter]
        public string InfoTooltip { get; set; }
        /// <summary>
        /// Compared by exact string match against the key name that `HandleKeyDown` receives; a
        /// match focuses the input and raises `ShortcutPressed`.
        /// </summary>
        [Parameter]
        public List<string> Shortcuts { get; set; } = new List<string>();
        /// <summary>
        /// Class list for the outer container; when null or empty, `OnParametersSet` fills in a
        /// default that depends on whether `Label` is set.
        /// </summary>
        [Parameter]
        public string NewDivCssClass { get; set; }
        /// <summary>
        /// When true, no container, label or tooltip is rendered. Date types get a plain wrapper
        /// div, the default `CssClass` becomes `fs-6` plus `auto-select-on-focus`, and the input
        /// can take focus on first render.
        /// </summary>
        [Parameter]
        public bool InGrid { get; set; }
        [Parameter]
        public bool RequiredField { get; set; }
        [Parameter]
        public EventCallback<KeyboardEventArgs> ShortcutPressed { get; set; }
        /// <summary>
        /// Only takes effect together with `InGrid`, in `OnAfterRenderAsync`.
        /// </summary>
        [Parameter]
        public bool OnLoadFocus { get; set; } = true;


        [Parameter]
        public EventCallback<string> TextChangedEvent { get; set; }
        /// <summary>
        /// Feeds the HTML `maxlength` attribute, the truncation in `_TextChanged`, the default
        /// digit counts for `Double`, and regex length bounds; a value of 0 skips `maxlength`.
        /// </summary>
        [Parameter]
        public int? MaxCharacter { get; set; }
        /// <summary>
        /// Clamping against `MaxValue` only happens when this is true and `MaxValue` is set, and
        /// only for int, int?, double and double? values.
        /// </summary>
        [Parameter]
        public bool HasMaxValue { get; set; } = true;

        [Parameter]
        public int? MaxValue { get; set; }

        [Parameter]
        public bool HasMinValue { get; set; } = true;

        /// <summary>
        /// Defaults to 0, so a numeric value below zero is raised to 0 in `Build` (e.g. -3 becomes
        /// 0) unless `HasMinValue` is false or this is null.
        /// </summary>
        [Parameter]
        public int? MinValue { get; set; } = 0;


        /// <summary>
        /// Selects both the editor component and the mask; if it equals the enum's default value,
        /// `Build` switches it to `AllowAll`.
        /// </summary>
        [Parameter]
        public InputGroupType Type { get; set; } = InputGroupType.Custom;

        /// <summary>
        /// Left null by default so `Build` can derive it, together with the after-decimal count,
        /// from `MaxCharacter`.
        /// </summary>
        [Parameter]
        public int? Double_BeforeDecimalCharCount { get; set; }
        [Parameter]
        public int? Double_AfterDecimalCharCount { get; set; }
        [Parameter]
        public string Double_DecimalSeperator { get; set; } = ",";

        /// <summary>
        /// Upper bound of the digit regex for `Vkn` when `MaxCharacter` is null; `Tckn_Length`
        /// plays the same role for `Tckn`.
        /// </summary>
        [Parameter]
        public int Vkn_Length { get; set; } = 11;
        [Parameter]
        public int Tckn_Length { get; set; } = 11;
        /// <summary>
        /// For `BelgeKod` this length overrides `MaxCharacter` and bounds the regex `.{1,n}`;
        /// `BelgeNo_Length` does the same for `BelgeNo`.
        /// </summary>
        [Parameter]
        public int BelgeKod_Length { get; set; } = 20;
        [Parameter]
        public int BelgeNo_Length { get; set; } = 20;
        /// <summary>
        /// Passed as `Mask` to both `DxDateEdit` and `DxTimeEdit`, so a time input needs this set
        /// to a time mask.
        /// </summary>
        [Parameter]
        public string DateTime_Mask { get; set; } = DateTimeMask.ShortDate; // t-> ShortTime

        /// <summary>
        /// Reused as the time editor's `Format`, `DisplayFormat` and `ScrollPickerFormat`.
        /// </summary>
        [Parameter]
        public string DateTime_DisplayFormat { get; set; } = "t"; //This is for giving a display format for Time 

        /// <summary>
        /// Only honoured outside a grid and when `Type` is not a date or time type; it then renders
        /// a `DxTextBox` in password mode instead of the masked input.
        /// </summary>
        [Parameter]
        public bool Password { get; set; }
        #endregion

        #region Private & Protected Accessors

        /// <summary>
        /// Twelve random lowercase letters per instance. They serve as the label's `for` target,
        /// the suffix of the tooltip element ids, the name suffix of the `window.initTooltip_`
        /// script function, the `quavinex-id` attribute, and the id passed to script. Letters only,
        /// so they are valid inside a JS identifier.
        /// </summary>
        private string id { get; set; } = GenerateGuid();
        private ElementReference? referance { get; set; }

        /// <summary>
        /// Set by reference capture when the non-grid date editor renders, and null before that;
        /// `DateOnFocus` uses it to open the drop-down. `TimeEdit` works the same way for the time
        /// editor.
        /// </summary>
        protected DxDateEdit<T> DateEdit { get; set; }
        protected DxTimeEdit<T> TimeEdit { get; set; }

        /// <summary>
        /// Parsed in `OnParametersSet` from the caller's `tabindex` attribute (0 when absent) and
        /// forwarded to the inner date and time editors, which get their own attribute
        /// dictionaries.
        /// </summary>
        protected int tabindex { get; set; }

        #endregion

        #region MixerFix whole method and its components, never change them, they are here for a reason

        #region Injections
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



        #endregion

        //Tooltip
        private bool showTooltip = false;

        /// <summary>
        /// Non-null only while a click-opened tooltip waits to auto-close. `HandleTooltipClick`
        /// uses it to decide between opening and closing, and `HideTooltip` uses it to keep a
        /// click-opened tooltip visible when the mouse leaves.
        /// </summary>
        private System.Threading.Timer tooltipTimer;





        #region Jsinvokables

        /// <summary>
        /// Callable from script through the `DotNetObjectReference` created in
        /// `OnAfterRenderAsync`; receives a key name such as "ArrowUp". It handles shortcut keys
        /// first, then arrow-key stepping for `Percentage` inputs.
        /// </summary>
        [JSInvokable]
        public void HandleKeyDown(string Key)
        {
            if (Shortcuts.Contains(Key))
            {
                var args = new KeyboardEventArgs { Key = Key };

                // Focuses the input before raising the shortcut callback, so the handler runs with
                // this field focused.
                base.FocusAsync();

                ShortcutPressed.InvokeAsync(args);
            }

            if (Type == InputGroupType.Percentage)
            {
                try
                {
                    // Converts `Value` through `dynamic` to an int; a null or non-numeric value
                    // throws, and the empty catch below ignores the key.
                    int yuzde = (int)(dynamic)Value;
                    if (Key == "ArrowUp")
                    {
                        {
                            // Up only steps within 0..99 and down only within 1..100, keeping the
                            // result in 0..100. For example, 100 plus ArrowUp stays 100 and
                            // returns early at the equality check.
                            if (yuzde < 100 && (yuzde >= 0))
                                yuzde++;
                        }
                    }
                    else if (Key == "ArrowDown" && yuzde <= 100 && (yuzde > 0))
                        yuzde--;

                    // An unchanged value returns here without raising `ValueChanged` or
                    // re-rendering.
                    if (yuzde == (int)(dynamic)Value)
                        return;
                    Value = (dynamic)yuzde;
                    ValueChanged.InvokeAsync(Value);
                    StateHasChanged();
                }
                catch (Exception)
                {

                }
            }


        }
        #endregion

        #region Blazor Lifecycle Method

        /// <summary>
        /// Bound as the base `TextChanged` in `OnParametersSet`, so it runs on every text edit. It
        /// ignores `changedText` and works from `Value`. For non-date types with `MaxCharacter`
        /// set, it cuts the string form of `Value` to that many characters and parses it back. For
        /// example, int 12345 with `MaxCharacter` 3 gives "123", so 123. It then reports the string
        /// form of `Value` to `TextChangedEvent`.
        /// </summary>
        protected void _TextChanged(string changedText)
        {
            try
            {
                T _value = Value;
                // A null value leaves early, so `TextChangedEvent` is not raised for it.
                if (_value == null)
                    return;

                if (Type != InputGroupType.Date && Type != InputGroupType.Time && Type != InputGroupType.DateTime)
                {
                    if (MaxCharacter.HasValue)
                    {
                        string text = string.Concat(_value.ToString().Take(MaxCharacter.GetValueOrDefault(20)));

                        if (typeof(T) == typeof(int))
                        {
                            if (Convert.ToInt64(Value) > int.MaxValue)
                            {
                                Value = (T)(object)int.MaxValue;
                            }
                            else
                                Value = (dynamic)Convert.ToInt32(text); //Converted for zero being in front of value like in T value 

                        }
                        else if (typeof(T) == typeof(double))
                            Value = (T)(object)(Convert.ToDouble(text)); //Converted for zero being in front of value like in T value 

                        else
                            Value = (dynamic)text; //Converted for zero being in front of value like in T value 

                        if (ValueChanged.HasDelegate)
                            ValueChanged.InvokeAsync(Value);

                    }
                }
                if (TextChangedEvent.HasDelegate)
                    TextChangedEvent.InvokeAsync(Value.ToString());
            }
            catch (Exception)
            {
                //The text entered can often return an exception error (In my opinion its because the entered text cant be parsed anymore) 
            }

        }


        /// <summary>
        /// Runs before each render that follows new parameters. It reads tabindex, fills default
        /// CSS, replaces `TextChanged` and adds `maxlength` before the base class processes
        /// parameters.
        /// </summary>
        protected override void OnParametersSet()
        {
            var tabindexValue = Attributes?.FirstOrDefault(a => a.Key == "tabindex").Value ?? "0";
            tabindex = Convert.ToInt32(tabindexValue);

            if (string.IsNullOrEmpty(NewDivCssClass))
            {
                // Example: with `Label` "Name" this yields " form-floating align-items-center
                // d-flex pb-2 w-100 ", and without a label the `form-floating` part is left out.
                NewDivCssClass = $"{(string.IsNullOrEmpty(Label) ? "" : " form-floating ")}align-items-center d-flex pb-2 w-100 ";
            }

            // Overwrites any `TextChanged` the parent supplied, so every edit goes through
            // `_TextChanged`.
            TextChanged = EventCallback.Factory.Create<string>(this, _TextChanged);
            ShowValidationIcon = false; // Always set validation icon to false

            NullText = NullText ?? ""; //neverNull

            // After this block `CssClass` is non-null and contains `w-100` in every case except
            // the in-grid default `fs-6`.
            if (CssClass == null)
            {
                CssClass = InGrid ? "fs-6" : (string.IsNullOrEmpty(Label) ? "w-100 form-control d-flex p-1" : "w-100 d-flex form-control");
            }
            else if (!CssClass.Contains("w-100"))
            {
                CssClass += " w-100";
            }

            // Only added when `Attributes` already exists and has no `maxlength`, so a
            // caller-supplied `maxlength` wins and repeated parameter sets do not add it twice.
            if (MaxCharacter != 0 && MaxCharacter.HasValue && Attributes != null && !Attributes.ContainsKey("maxlength"))
            {
                Attributes?.Add("maxlength", MaxCharacter.ToString());
            }


            base.OnParametersSet();
        }

        /// <summary>
        /// Three paths: outside a grid a container with the editor, label and tooltip; in a grid
        /// with Date or DateTime a wrapped `DxDateEdit`; otherwise `Build` directly. Each branch
        /// uses its own constant sequence numbers, which Blazor's diffing relies on to match
        /// elements across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (!InGrid)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", NewDivCssClass);
                __builder.AddAttribute(2, "style", "position: relative; width: 100%; margin-bottom:0.4rem; margin-top:0.4rem;");
                // A click anywhere in the container focuses the inner input through
                // `FocusInputAsync`.
                __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleContainerClick));

                if (Type == InputGroupType.DateTime || Type == InputGroupType.Date)
                {
                    // Wraps the current `Value` in a holder so `DateExpression` below has a
                    // property expression to point at.
                    var dateData = new TempDataHolder<T>(Value);

                    __builder.OpenComponent<DxDateEdit<T>>(4);
                    // A custom attribute requests select-all on focus, and `onclick` runs
                    // `DateOnFocus` so clicking the field opens the picker unless a date was just
                    // chosen.
                    __builder.AddComponentParameter(5, "Attributes", new Dictionary<string, object>
                    {
                        { "quavinex-on-focus-select-all-date", "true" },
                        { "tabindex", tabindex },
                        { "onclick", new Action(DateOnFocus) }
                    });
                    __builder.AddComponentParameter(6, "Mask", DateTime_Mask);
                    __builder.AddComponentParameter(7, "CssClass", "d-flex " + (string.IsNullOrEmpty(CssClass) ? (string.IsNullOrEmpty(Label) ? "p-1 form-control" : "form-control") : CssClass));
                    __builder.AddComponentParameter(8, "Date", Value);
                    __builder.AddComponentParameter(9, "DateChanged", EventCallback.Factory.Create<T>(this, date => DateChanged(date)));
                    __builder.AddComponentParameter(10, "DateExpression", (Expression<Func<T>>)(() => dateData.tempProp));
                    __builder.AddComponentParameter(11, "PickerDisplayMode", DatePickerDisplayMode.DropDown);
                    __builder.AddComponentParameter(12, "ReadOnly", ReadOnly);
                    __builder.AddComponentParameter(13, "Enabled", Enabled);
                    // Uses an advancing caret and the tr-TR culture for the date mask sections.
                    __builder.AddComponentParameter(14, "MaskProperties", (RenderFragment)(__builder2 =>
                    {
                        __builder2.OpenComponent<DxDateTimeMaskProperties>(0);
                        __builder2.AddComponentParameter(1, "CaretMode", MaskCaretMode.Advancing);
                        __builder2.AddComponentParameter(2, "Culture", new System.Globalization.CultureInfo("tr-TR"));
                        __builder2.CloseComponent();
                    }));
                    __builder.AddComponentReferenceCapture(15, component => DateEdit = (DxDateEdit<T>)component);
                    __builder.CloseComponent();
                }
                else if (Type == InputGroupType.Time)
                {
                    var timeData = new TempDataHolder<T>(Value);

                    __builder.OpenComponent<DxTimeEdit<T>>(16);
                    __builder.AddComponentParameter(17, "Mask", DateTime_Mask);
                    __builder.AddComponentParameter(18, "Format", DateTime_DisplayFormat);
                    __builder.AddComponentParameter(19, "DisplayFormat", DateTime_DisplayFormat);
                    __builder.AddComponentParameter(20, "CssClass", "d-flex " + (string.IsNullOrEmpty(CssClass) ? (string.IsNullOrEmpty(Label) ? "p-1 form-control" : "form-control") : CssClass));
                    __builder.AddComponentParameter(21, "ScrollPickerFormat", DateTime_DisplayFormat);
                    __builder.AddComponentParameter(22, "Time", Value);
                    // Shares `DateChanged` with the date editor, so picking a time also sets
                    // `_preventReopen`.
                    __builder.AddComponentParameter(23, "TimeChanged", EventCallback.Factory.Create<T>(this, date => DateChanged(date)));
                    __builder.AddComponentParameter(24, "TimeExpression", (Expression<Func<T>>)(() => timeData.tempProp));
                    __builder.AddComponentParameter(25, "ReadOnly", ReadOnly);
                    __builder.AddComponentParameter(26, "Enabled", Enabled);
                    __builder.AddComponentParameter(27, "Attributes", new Dictionary<string, object>
                    {
                        { "tabindex", tabindex },
                        { "onclick", new Action(TimeOnFocus) }
                    });
                    __builder.AddComponentReferenceCapture(28, component => TimeEdit = (DxTimeEdit<T>)component);
                    __builder.CloseComponent();
                }
                else if (Password)
                {
                    string passwordText = Value?.ToString() ?? "";

                    __builder.OpenComponent<DxTextBox>(29);
                    __builder.AddComponentParameter(30, "DisplayFormat", DisplayFormat);
                    __builder.AddComponentParameter(31, "CssClass", CssClass);
                    __builder.AddComponentParameter(32, "Attributes", Attributes ?? new Dictionary<string, object>());
                    __builder.AddComponentParameter(33, "Text", passwordText);
                    __builder.AddComponentParameter(34, "TextChanged", EventCallback.Factory.Create<string>(this, text =>
                    {
                        // Converts the text to `T`'s underlying type when `T` is nullable, e.g.
                        // `T` int? and "42" gives 42, then raises `ValueChanged`.
                        Value = (T)Convert.ChangeType(text, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
                        return ValueChanged.InvokeAsync(Value);
                    }));
                    __builder.AddComponentParameter(35, "Password", true);
                    __builder.CloseComponent();
                }
                else
                {
                    // Every other type is rendered by `Build` as the configured base masked input.
                    __builder.AddContent(36, new RenderFragment(Build));
                }

                if (!string.IsNullOrEmpty(Label))
                {
                    __builder.OpenElement(37, "label");
                    __builder.AddAttribute(38, "for", id);
                    __builder.AddAttribute(39, "class", "quavinex-floating-label");
                    __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLabelClick));
                    // Propagation is not stopped, so a label click also reaches the container's
                    // click handler and both call `FocusInputAsync`.
                    __builder.AddEventStopPropagationAttribute(41, "onclick", false);

                    __builder.OpenElement(42, "span");
                    __builder.AddAttribute(43, "class", "label-text");
                    __builder.AddContent(44, Label);
                    __builder.CloseElement();

                    if (!string.IsNullOrEmpty(InfoTooltip))
                    {
                        __builder.OpenElement(45, "span");
                        __builder.AddAttribute(46, "class", "tooltip-background");

                        __builder.OpenElement(47, "span");
                        __builder.AddAttribute(48, "class", "tooltip-icon");
                        __builder.AddAttribute(49, "id", "tooltip-icon-" + id);
                        __builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                        // Stopping propagation keeps clicks on the "?" icon from reaching the
                        // label and container focus handlers.
                        __builder.AddEventStopPropagationAttribute(51, "onclick", true);
                        __builder.AddAttribute(52, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltip));
                        __builder.AddAttribute(53, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltip));
                        __builder.AddMarkupContent(54, "?");
                        __builder.CloseElement();

                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                // Placed at container level with `position: fixed` so the bubble is not clipped by
                // the label. The `show` class follows `showTooltip`, and its coordinates come from
                // the `initTooltip_` script.
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    __builder.OpenElement(55, "div");
                    __builder.AddAttribute(56, "id", "tooltip-" + id);
                    __builder.AddAttribute(57, "class", "global-tooltip " + (showTooltip ? "show" : ""));
                    __builder.AddAttribute(58, "style", "position: fixed; z-index: 999999;");
                    __builder.AddContent(59, InfoTooltip);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                return;
            }

            // In a grid, a Date or DateTime editor gets no `onclick` drop-down handler and no
            // reference capture, so `DateOnFocus` never runs for it. The wrapper's `title` shows
            // the current value on hover.
            if (Type == InputGroupType.DateTime || Type == InputGroupType.Date)
            {
                var gridDateData = new TempDataHolder<T>(Value);

                __builder.OpenElement(60, "div");
                __builder.AddAttribute(61, "class", "w-100");
                __builder.AddAttribute(62, "title", Value);
                __builder.AddAttribute(63, "id", id);

                __builder.OpenComponent<DxDateEdit<T>>(64);
                __builder.AddComponentParameter(65, "Mask", DateTime_Mask);
                __builder.AddComponentParameter(66, "CssClass", string.IsNullOrEmpty(CssClass) ? "" : CssClass);
                __builder.AddComponentParameter(67, "Date", Value);
                __builder.AddComponentParameter(68, "DateChanged", EventCallback.Factory.Create<T>(this, date => DateChanged(date)));
                __builder.AddComponentParameter(69, "DateExpression", (Expression<Func<T>>)(() => gridDateData.tempProp));
                __builder.AddComponentParameter(70, "PickerDisplayMode", DatePickerDisplayMode.DropDown);
                __builder.AddComponentParameter(71, "ReadOnly", ReadOnly);
                __builder.AddComponentParameter(72, "Enabled", Enabled);
                __builder.AddComponentParameter(73, "Attributes", new Dictionary<string, object>
                {
                    { "tabindex", tabindex }
                });
                __builder.AddComponentParameter(74, "MaskProperties", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenComponent<DxDateTimeMaskProperties>(0);
                    __builder2.AddComponentParameter(1, "CaretMode", MaskCaretMode.Advancing);
                    __builder2.AddComponentParameter(2, "Culture", new System.Globalization.CultureInfo("tr-TR"));
                    __builder2.CloseComponent();
                }));
                __builder.CloseComponent();

                __builder.CloseElement();
                return;
            }

            __builder.AddContent(75, new RenderFragment(Build));
        }

        /// <summary>
        /// Called as a render fragment on each render of the masked-input path. It writes the mask
        /// settings and may adjust `Type`, `MaxCharacter` and `Value` before handing off to the
        /// base renderer.
        /// </summary>
        protected void Build(RenderTreeBuilder builder)
        {
            if (Type == default(InputGroupType))
            {
                Type = InputGroupType.AllowAll;
            }

            #region Type specifics

            if (Type == InputGroupType.Double)
            {
                // Derived digit counts: `MaxCharacter` 10 gives 8 before and 2 after the
                // separator, and `MaxCharacter` 2 gives 3 and 2. With neither count nor
                // `MaxCharacter` set, the result is also 3 and 2; any count set by the caller is
                // left untouched.
                if (Double_AfterDecimalCharCount == null && Double_BeforeDecimalCharCount == null && MaxCharacter != null)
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
                else if (Double_AfterDecimalCharCount == null && Double_BeforeDecimalCharCount == null)
                {
                    if (MaxCharacter == null)
                    {
                        Double_BeforeDecimalCharCount = 3;
                        Double_AfterDecimalCharCount = 2;
                    }
                }

            }

            if (Type == InputGroupType.DateTime || Type == InputGroupType.Date || Type == InputGroupType.Time)
            {
                if (Value == null)
                {
                    if (typeof(T) == typeof(DateTime) || typeof(T) == typeof(DateTime?))
                    {
                        Value = (T)(object)DateTime.Now;
                    }

                }

            }

            if (Type == InputGroupType.IntWithoutFormat)
            {
                base.MaskMode = MaskMode.Numeric;
                base.Mask = "D";
            }
            if (Type == InputGroupType.Int)
            {
                base.MaskMode = MaskMode.Numeric;
            }
            else if (Type == InputGroupType.Double)
            {
                // The base may have no attribute dictionary yet, so one is created before the
                // select-all marker is added; the key check keeps later renders from adding it
                // twice.
                if (base.Attributes == null)
                {
                    base.Attributes = new Dictionary<string, object>();
                }

                if (!base.Attributes.ContainsKey("quavinex-on-focus-select-all"))
                {
                    base.Attributes.Add("quavinex-on-focus-select-all", true);
                }

                
                // Example: an after-decimal count of 2 gives the numeric mask "N2".
                base.Mask = $"N{Double_AfterDecimalCharCount}";
            }
            else if (Type == InputGroupType.Percentage)
            {
                base.MaskMode = MaskMode.Numeric;
                base.Mask = NumericMask.Percentage;
            }
            else if (Type == InputGroupType.Currency)
            {
                base.MaskMode = MaskMode.Numeric;
                base.Mask = NumericMask.Currency;
            }
            else if (Type == InputGroupType.Date)
            {
                base.Mask = DateTimeMask.ShortDate;
                base.DisplayFormat = DateTimeMask.LongDate;

                base.ChildContent = (__builder2) =>
                {
                    __builder2.OpenComponent<DxDateTimeMaskProperties>(0);
                    __builder2.AddComponentParameter(1, "CaretMode", MaskCaretMode.Advancing);
                    __builder2.AddComponentParameter(2, "UpdateNextSectionOnCycleChange", true);
                    __builder2.CloseComponent();
                };
            }
            else if (Type == InputGroupType.Time)
            {
                base.Mask = DateTimeMask.ShortTime;
                base.DisplayFormat = DateTimeMask.ShortTime;

                base.ChildContent = (__builder2) =>
                {
                    __builder2.OpenComponent<DxDateTimeMaskProperties>(0);
                    __builder2.AddComponentParameter(1, "CaretMode", MaskCaretMode.Advancing);
                    __builder2.AddComponentParameter(2, "UpdateNextSectionOnCycleChange", true);
                    __builder2.CloseComponent();
                };
            }
            else if (Type == InputGroupType.DateTime)
            {
                base.Mask = DateTimeMask.ShortDateTime;
                base.DisplayFormat = DateTimeMask.LongDateTime;

                base.ChildContent = (__builder2) =>
                {
                    __builder2.OpenComponent<DxDateTimeMaskProperties>(0);
                    __builder2.AddComponentParameter(1, "CaretMode", MaskCaretMode.Advancing);
                    __builder2.AddComponentParameter(2, "UpdateNextSectionOnCycleChange", true);
                    __builder2.CloseComponent();
                };
            }
            else if (Type == InputGroupType.BelgeKod)
            {
                // With the default length 20 the mask is ".{1,20}". Writing `MaxCharacter` keeps
                // the truncation in `_TextChanged` at the same length.
                string mask = @".{1," + BelgeKod_Length + "}";
                MaxCharacter = BelgeKod_Length;
                base.MaskMode = MaskMode.RegEx;
                base.Mask = mask;
            }
            else if (Type == InputGroupType.BelgeNo)
            {
                string mask = @".{1," + BelgeNo_Length + "}";
                MaxCharacter = BelgeNo_Length;
                base.MaskMode = MaskMode.RegEx;
                base.Mask = mask;
            }
            else if (Type == InputGroupType.StringWithoutSpace)
            {
                // `\w` allows letters, digits and underscore but no whitespace; with
                // `MaxCharacter` null the mask is `\w{1,20}`.
                string mask = @"\w" + "{1," + MaxCharacter.GetValueOrDefault(20) + "}";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = mask;
            }
            else if (Type == InputGroupType.AllowAll)
            {

            }

            else if (Type == InputGroupType.Vkn)
            {
                // The length chosen here is written back to `MaxCharacter`; with the defaults the
                // mask is "[0-9]{1,11}?".
                int maxlen = MaxCharacter ?? Vkn_Length;
                MaxCharacter = maxlen;
                var Vkn_Mask = "[0-9]{1," + maxlen + "}?";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = Vkn_Mask;
            }
            else if (Type == InputGroupType.Tckn)
            {
                int maxlen = MaxCharacter ?? Tckn_Length;
                MaxCharacter = maxlen;
                var Tckn_Mask = "[0-9]{1," + maxlen + "}";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = Tckn_Mask;
            }
            else if (Type == InputGroupType.Iban)
            {
                // Regex: a literal "TR", then 1–2 digits, five space-separated groups of 1–4
                // digits, and a final group of 1–2 digits.
                var IBAN_Mask = @"(TR)[0-9]{1,2} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,4} [0-9]{1,2}";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = IBAN_Mask;
            }
            else if (Type == InputGroupType.TelefonNumarasi)
            {
                // An optional leading 0 followed by four optional digit groups of 1–3, 1–3, 1–2
                // and 1–2 digits.
                var PhoneNumber_Mask = @"(0)?[0-9]{1,3}?[0-9]{1,3}?[0-9]{1,2}?[0-9]{1,2}?";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = PhoneNumber_Mask;
            }
            else if (Type == InputGroupType.PostaKodu)
            {
                var PostCode_Mask = @"\d{5}?";
                base.MaskMode = MaskMode.RegEx;
                base.Mask = PostCode_Mask;
            }


            //CssClass
            NullText = NullText ?? ""; //neverNull
            if (CssClass == null)
            {
                CssClass = InGrid ? "fs-6" : (string.IsNullOrEmpty(Label) ? "w-100 form-control d-flex p-1" : "w-100 d-flex form-control");
            }
            else if (!CssClass.Contains("w-100"))
            {
                CssClass += " w-100";
            }

            // The `Contains` check keeps repeated renders from appending the class again.
            if (InGrid && !CssClass.Contains("auto-select-on-focus"))
            {
                CssClass += " auto-select-on-focus";
            }


            #endregion



            #region MaxValue and MinValue

            // Example: `MaxValue` 100 and an int `Value` of 150 set `Value` to 100 and raise
            // `ValueChanged`. A null value becomes 0 and a double NaN becomes 0.0, without
            // notification unless a clamp follows.
            if (HasMaxValue)
            {
                if (MaxValue != null)
                {
                    if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
                    {
                        if (Value == null)
                            Value = (T)(object)(0);
                        if (Convert.ToInt32(Value) > MaxValue)
                        {
                            Value = (T)(object)MaxValue;
                            ValueChanged.InvokeAsync(Value);
                        }


                    }
                    else if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
                    {
                        if (Value == null)
                            Value = (T)(object)(0.0);
                        if (double.IsNaN((dynamic)Value))
                        {
                            Value = (T)(object)(0.0);
                        }
                        if (Convert.ToDouble(Value) > MaxValue)
                        {
                            Value = (dynamic)MaxValue;
                            ValueChanged.InvokeAsync(Value);
                        }

                    }
                }
            }
            if (HasMinValue)
            {
                if (MinValue != null)
                {
                    // Checks the nullable and plain forms of int, and then of double, in the same
                    // way as the maximum block.
                    if (Nullable.GetUnderlyingType(typeof(T)) == typeof(int) || typeof(T) == typeof(int))
                    {
                        if (Value == null)
                            Value = (T)(object)(0);
                        // Example: `MinValue` 0 and a value of -3 set `Value` to 0 and raise
                        // `ValueChanged`.
                        if (Convert.ToInt32(Value) < MinValue)
                        {
                            Value = (T)(object)MinValue;
                            ValueChanged.InvokeAsync(Value);
                        }
                    }
                    else if (Nullable.GetUnderlyingType(typeof(T)) == typeof(double) || typeof(T) == typeof(double))
                    {
                        if (Value == null)
                            Value = (T)(object)(0.0);
                        if (double.IsNaN((dynamic)Value))
                        {
                            Value = (T)(object)(0.0);
                        }
                        if (Convert.ToDouble(Value) < MinValue)
                        {
                            Value = (dynamic)MinValue;
                            ValueChanged.InvokeAsync(Value);
                        }

                    }
                }
            }
            #endregion

            // Renders the base masked input using the mask, CSS and value prepared above.
            base.BuildRenderTree(builder);
        }

        //This method is only used at fist render to initialize, and to give attibutes guid
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // All setup below runs once. It creates `Attributes` if missing, registers the tooltip
            // script, tags the input with `quavinex-id`, re-renders, then hands script a reference
            // to this instance.
            if (firstRender)
            {
                if (Attributes == null)
                {
                    Attributes = new Dictionary<string, object>();
                }

                #region Initialize inputs tooltip positioning

                if (!string.IsNullOrEmpty(InfoTooltip))
                {

                    // Defines and runs a per-instance `initTooltip_{id}` function. It sets the
                    // icon's mouseenter to place the tooltip 10px right of the icon, vertically
                    // centred on it. Example: icon right 200, top 100, height 20 and tooltip
                    // height 40 give left 210px and top 90px.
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
                #endregion


                // Added after the first render, so the attribute only reaches the markup through
                // the `StateHasChanged` that follows.
                if (!Attributes.ContainsKey("quavinex-id"))
                {
                    Attributes.Add("quavinex-id", id);
                }

                StateHasChanged();

                // Yields briefly so the re-render queued above can run before script looks up the
                // input.
                await Task.Delay(1);

                //SETUP INPUTs and GRIDs on Load events after rerendering a component 

                //This just listens for custon on.. events on main input 
                await JS.InvokeAsync<object>("window.handleInputKeyPress", DotNetObjectReference.Create(this), id);


                // Only inputs inside a grid take focus automatically on load.
                if (InGrid && OnLoadFocus)
                {
                    await this.FocusAsync();
                }


            }

            await base.OnAfterRenderAsync(firstRender);
        }


        #endregion

        #region Events

        //InGrid false ise
        private async void HandleContainerClick(MouseEventArgs e)
        {
            await FocusInputAsync();
        }

        private async void HandleLabelClick(MouseEventArgs e)
        {
            await FocusInputAsync();
        }

        /// <summary>
        /// Looks up the element with `id` in script and focuses it; if that element is not
        /// focusable, it focuses and clicks the first input or textarea inside it. When script
        /// reports false or throws, it falls back to the base `FocusAsync`, and a failure there is
        /// ignored.
        /// </summary>
        private async Task FocusInputAsync()
        {
            try
            {
                // Önce JavaScript ile elementleri aramayı dene
                var jsResult = await JS.InvokeAsync<bool>("eval", $@"
                (() => {{
                    let mainInput = document.getElementById('{id}');
                    if (mainInput && mainInput.focus) {{
                        mainInput.focus();
                        return true;
                    }}

                    let dxContainer = document.getElementById('{id}');
                    if (dxContainer) {{
                        let actualInput = dxContainer.querySelector('input[type=""text""], input[type=""number""], input, textarea');
                        if (actualInput) {{
                            actualInput.focus();
                            actualInput.click();
                            return true;
                        }}
                    }}

                    return false;
                }})();
            ");

                if (!jsResult)
                {
                    // Fallback: Blazor FocusAsync
                    await FocusAsync();
                }
            }
            catch
            {
                try
                {
                    await FocusAsync();
                }
                catch
                {
                    // Son çare: ignore
                }
            }
        }

        /// <summary>
        /// Toggles the tooltip. If no timer is pending, it opens the tooltip and starts a 4-second
        /// auto-close; otherwise it closes it and drops the timer. Example: a first click opens the
        /// tooltip and a second click within 4 s closes it at once.
        /// </summary>
        private void HandleTooltipClick(MouseEventArgs e)
        {
            showTooltip = tooltipTimer == null;
            StateHasChanged();

            if (showTooltip)
            {
                if (!string.IsNullOrEmpty(InfoTooltip))
                {
                    // Re-runs the positioning function registered on first render, if it exists.
                    JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
                }

                // 4 saniye sonra otomatik kapat
                tooltipTimer?.Dispose();
                // The callback is marshalled through `InvokeAsync` onto the component's context.
                // It acts only when it belongs to the current timer, so a superseded timer cannot
                // close a newer tooltip.
                tooltipTimer = new System.Threading.Timer(timer => InvokeAsync(() =>
                {
                    if (tooltipTimer != timer) return;
                    showTooltip = false;
                    tooltipTimer = null;
                    StateHasChanged();
                }));
                // One-shot: fires once after 4000 ms, with no repeat period.
                tooltipTimer.Change(4000, Timeout.Infinite);
            }
            else
            {
                tooltipTimer?.Dispose();
                tooltipTimer = null;
            }
        }

        #region ShowTooltip
        /// <summary>
        /// Hover opens the tooltip only if it is not already shown, then repositions it through the
        /// registered script function.
        /// </summary>
        private async void ShowTooltip()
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

        // Kapatınca hemen gizle
        private void HideTooltip()
        {
            // A tooltip opened by click stays until its timer ends; only a hover-opened tooltip
            // hides on mouse leave.
            if (tooltipTimer==null)
            {
                showTooltip = false;
                StateHasChanged();
            }
            
        }
        #endregion


        /// <summary>
        /// Set when a date or time is picked and cleared by the next editor click, so that click
        /// does not reopen the drop-down right after a selection.
        /// </summary>
        private bool _preventReopen = false;

        /// <summary>
        /// Shared by the date and time editors: it stores the new value, notifies the parent and
        /// arms `_preventReopen`.
        /// </summary>
        protected void DateChanged(T newDate)
        {

            _preventReopen = true;

            Value = newDate;
            ValueChanged.InvokeAsync(newDate);


        }

        /// <summary>
        /// Bound to the date editor's `onclick`; it opens the drop-down unless that click follows a
        /// selection. `TimeOnFocus` does the same for the time editor.
        /// </summary>
        protected void DateOnFocus()
        {
            if (_preventReopen)
            {
                _preventReopen = false;
                return;
            }

            if (DateEdit != null)
            {
                DateEdit.ShowDropDown();
            }
        }

        protected void TimeOnFocus()
        {
            if (_preventReopen)
            {
                _preventReopen = false;
                return;
            }
            if (TimeEdit != null)
            {
                TimeEdit.ShowDropDown();
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Disposes any pending auto-close timer so its callback does not fire after the component
        /// is gone.
        /// </summary>
        public void Dispose()
        {
            tooltipTimer?.Dispose();
        }
        /// <summary>
        /// Builds a 12-character string by picking random letters from a–z with a new `Random` on
        /// each call.
        /// </summary>
        private static string GenerateGuid()
        {
            var random = new Random();
            return new string(Enumerable.Repeat("abcdefghijklmnopqrstuvwxyz", 12)
                .Select(s => s[random.Next(s.Length)]).ToArray());
        }
    }
}
