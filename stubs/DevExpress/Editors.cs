// Stands in for DevExpress Blazor: the text, masked, memo, spin, date, time and check box editors and the editor button.
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DevExpress.Blazor
{
    /// <summary>Single-line text editor: an input showing Text inside a box styled by CssClass, with Buttons at the right.</summary>
    public class DxTextBox : ComponentBase
    {
        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public BindValueMode BindValueMode { get; set; }
        /// <summary>
        /// ShowValidationIcon is accepted but never read, so this editor shows no validation icon,
        /// while DevExpress editors can show one for the validation state.
        /// </summary>
        [Parameter] public bool? ShowValidationIcon { get; set; }
        [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; } = DataEditorClearButtonDisplayMode.Never;
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public RenderFragment Buttons { get; set; }
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter] public bool Password { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        readonly string uid = Ui.NewId();
        ElementReference input;
        bool focused;

        /// <summary>Id of the input element; the editor box itself carries Id.</summary>
        public string InputId => (Id ?? uid) + "_I";
        public Task FocusAsync() => Ui.Focus(input);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "id", Id ?? uid);
            b.AddAttribute(2, "class", Ui.Css("dxbl-text-edit d-flex align-items-center", CssClass));
            b.OpenElement(3, "input");
            b.AddMultipleAttributes(4, Attributes);
            b.AddAttribute(5, "id", InputId);
            b.AddAttribute(6, "type", Password ? "password" : "text");
            b.AddAttribute(7, "class", Ui.Input);
            b.AddAttribute(8, "value", focused ? Text : Ui.Format(Text, DisplayFormat));
            b.AddAttribute(9, "placeholder", NullText);
            b.AddAttribute(10, "readonly", ReadOnly);
            b.AddAttribute(11, BindValueMode == BindValueMode.OnInput ? "oninput" : "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetText(e.Value as string)));
            b.AddAttribute(12, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => focused = true));
            b.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => focused = false));
            b.AddElementReferenceCapture(14, r => input = r);
            b.CloseElement();
            if (ClearButtonDisplayMode == DataEditorClearButtonDisplayMode.Auto && !ReadOnly && !string.IsNullOrEmpty(Text))
            {
                b.OpenElement(15, "button");
                b.AddAttribute(16, "type", "button");
                b.AddAttribute(17, "class", "btn btn-sm border-0 px-1 dxbl-edit-btn-clear");
                b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetText("")));
                b.AddContent(19, "×");
                b.CloseElement();
            }
            b.AddContent(20, Buttons);
            b.CloseElement();
        }

        Task SetText(string text)
        {
            Text = text;
            return TextChanged.InvokeAsync(text);
        }
    }

    /// <summary>Text input editing a typed Value: Mask is a .NET format string (or a regular expression with MaskMode.RegEx), DisplayFormat is shown while not focused.</summary>
    public class DxMaskedInput<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public Expression<Func<T>> ValueExpression { get; set; }
        [Parameter] public string Mask { get; set; }
        [Parameter] public MaskMode MaskMode { get; set; }
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool? ShowValidationIcon { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public RenderFragment ChildContent { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        ElementReference input;
        string editText;   // the text being typed; null while not focused

        public Task FocusAsync() => Ui.Focus(input);

        string MaskText => MaskMode == MaskMode.RegEx ? Value?.ToString() : Ui.Format(Value, Mask);

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-masked-input d-flex align-items-center", CssClass));
            b.OpenElement(2, "input");
            b.AddMultipleAttributes(3, Attributes);
            b.AddAttribute(4, "type", "text");
            b.AddAttribute(5, "class", Ui.Input);
            b.AddAttribute(6, "value", editText ?? (string.IsNullOrEmpty(DisplayFormat) ? MaskText : Ui.Format(Value, DisplayFormat)));
            b.AddAttribute(7, "placeholder", NullText);
            b.AddAttribute(8, "readonly", ReadOnly);
            b.AddAttribute(9, "disabled", !Enabled);
            b.AddAttribute(10, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => editText = MaskText ?? ""));
            b.AddAttribute(11, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => editText = null));
            b.AddAttribute(12, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnInput(e.Value as string ?? "")));
            b.AddElementReferenceCapture(13, r => input = r);
            b.CloseElement();
            b.AddContent(14, ChildContent);
            b.CloseElement();
        }

        async Task OnInput(string text)
        {
            editText = text;
            // The mask here only formats the shown text and, in RegEx mode, keeps a non-matching
            // entry from reaching Value; the keystroke itself is never blocked, whereas a
            // DevExpress mask restricts input as it is typed.
            if (MaskMode == MaskMode.RegEx && text.Length > 0 && !string.IsNullOrEmpty(Mask) && !Regex.IsMatch(text, "^(?:" + Mask + ")$")) return;
            if (!Ui.TryParse(text, out T value)) return;
            Value = value;
            await ValueChanged.InvokeAsync(value);
            await TextChanged.InvokeAsync(text);
        }
    }

    /// <summary>Multi-line editor: a textarea editing Text.</summary>
    public class DxMemo : ComponentBase
    {
        [Parameter] public string Text { get; set; }
        [Parameter] public EventCallback<string> TextChanged { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "textarea");
            b.AddAttribute(1, "class", Ui.Css("dxbl-memo", CssClass));
            b.AddAttribute(2, "placeholder", NullText);
            b.AddAttribute(3, "value", Text);
            b.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                Text = e.Value as string;
                return TextChanged.InvokeAsync(Text);
            }));
            b.CloseElement();
        }
    }

    /// <summary>Numeric editor with up/down buttons (a number input).</summary>
    public class DxSpinEdit<T> : ComponentBase
    {
        [Parameter] public T Value { get; set; }
        [Parameter] public EventCallback<T> ValueChanged { get; set; }
        [Parameter] public Expression<Func<T>> ValueExpression { get; set; }
        [Parameter] public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "input");
            // A native number input takes the place of the DevExpress spin editor, so its buttons
            // and stepping come from the browser.
            b.AddAttribute(1, "type", "number");
            b.AddAttribute(2, "class", Ui.Css("dxbl-spin-edit", CssClass));
            b.AddAttribute(3, "value", Convert.ToString(Value, CultureInfo.InvariantCulture));
            b.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var text = e.Value as string;
                if (string.IsNullOrEmpty(text)) return Set(default);
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? Set(Ui.As<T>(d)) : Task.CompletedTask;
            }));
            b.CloseElement();
        }

        Task Set(T value)
        {
            Value = value;
            return ValueChanged.InvokeAsync(value);
        }
    }

    /// <summary>Date editor: a native date (or date-time, when Mask/Format has a time part) input whose picker is the drop-down calendar.</summary>
    public class DxDateEdit<T> : ComponentBase
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public T Date { get; set; }
        [Parameter] public EventCallback<T> DateChanged { get; set; }
        [Parameter] public Expression<Func<T>> DateExpression { get; set; }
        [Parameter] public string Mask { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public DatePickerDisplayMode PickerDisplayMode { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }
        [Parameter] public RenderFragment MaskProperties { get; set; }
        [Parameter] public RenderFragment ChildContent { get; set; }

        ElementReference input;

        public void ShowDropDown() => _ = DxJS.InvokeVoidAsync("DxStandIn.showPicker", input).AsTask();

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var f = Mask ?? Format ?? "";
            // Mask and Format only choose between the browser's date and datetime-local inputs
            // here, and PickerDisplayMode is not read; DevExpress shows the text in that format
            // and opens its own calendar.
            bool time = f.Length == 1 ? "fFgGt T".Contains(f) : f.Contains('H') || f.Contains('h');
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-date-edit d-flex align-items-center", CssClass));
            b.OpenElement(2, "input");
            b.AddMultipleAttributes(3, Attributes);
            b.AddAttribute(4, "type", time ? "datetime-local" : "date");
            b.AddAttribute(5, "class", Ui.Input);
            // Only a DateTime value is shown, so a DateTimeOffset or DateOnly T renders empty
            // here, though DevExpress DxDateEdit accepts those types.
            b.AddAttribute(6, "value", Date is DateTime d ? d.ToString(time ? "yyyy-MM-ddTHH:mm" : "yyyy-MM-dd", CultureInfo.InvariantCulture) : "");
            b.AddAttribute(7, "placeholder", NullText);
            b.AddAttribute(8, "readonly", ReadOnly);
            b.AddAttribute(9, "disabled", !Enabled);
            b.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var text = e.Value as string;
                if (!string.IsNullOrEmpty(text) && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) return Task.CompletedTask;
                Date = string.IsNullOrEmpty(text) ? default : Ui.As<T>(DateTime.Parse(text, CultureInfo.InvariantCulture));
                return DateChanged.InvokeAsync(Date);
            }));
            b.AddElementReferenceCapture(11, r => input = r);
            b.CloseElement();
            b.AddContent(12, MaskProperties);
            b.AddContent(13, ChildContent);
            b.CloseElement();
        }
    }

    /// <summary>Time editor: a native time input whose picker is the scroll picker; T may be TimeSpan, TimeOnly or DateTime (date part kept).</summary>
    public class DxTimeEdit<T> : ComponentBase
    {
        [Inject] IJSRuntime DxJS { get; set; }
        [Parameter] public T Time { get; set; }
        [Parameter] public EventCallback<T> TimeChanged { get; set; }
        [Parameter] public Expression<Func<T>> TimeExpression { get; set; }
        [Parameter] public string Mask { get; set; }
        [Parameter] public string Format { get; set; }
        [Parameter] public string DisplayFormat { get; set; }
        [Parameter] public string ScrollPickerFormat { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

        ElementReference input;

        public void ShowDropDown() => _ = DxJS.InvokeVoidAsync("DxStandIn.showPicker", input).AsTask();

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-time-edit d-flex align-items-center", CssClass));
            b.OpenElement(2, "input");
            b.AddMultipleAttributes(3, Attributes);
            // The browser's time input replaces the DevExpress scroll picker, and Mask, Format,
            // DisplayFormat and ScrollPickerFormat are not read; the value is written as hours and
            // minutes only, so seconds never show.
            b.AddAttribute(4, "type", "time");
            b.AddAttribute(5, "class", Ui.Input);
            b.AddAttribute(6, "value", Time switch { TimeSpan t => t.ToString(@"hh\:mm"), DateTime d => d.ToString("HH:mm"), TimeOnly t => t.ToString("HH:mm", CultureInfo.InvariantCulture), _ => "" });
            b.AddAttribute(7, "readonly", ReadOnly);
            b.AddAttribute(8, "disabled", !Enabled);
            b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                if (!TimeSpan.TryParse(e.Value as string, CultureInfo.InvariantCulture, out var ts)) return Task.CompletedTask;
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                Time = Ui.As<T>(type == typeof(DateTime) ? (Time is DateTime d ? d.Date : DateTime.Today) + ts : type == typeof(TimeOnly) ? TimeOnly.FromTimeSpan(ts) : ts);
                return TimeChanged.InvokeAsync(Time);
            }));
            b.AddElementReferenceCapture(10, r => input = r);
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>Mask settings placed inside a date/time editor; renders nothing.</summary>
    public class DxDateTimeMaskProperties : ComponentBase
    {
        [Parameter] public MaskCaretMode CaretMode { get; set; }
        [Parameter] public CultureInfo Culture { get; set; }
        [Parameter] public bool UpdateNextSectionOnCycleChange { get; set; }
    }

    /// <summary>Check box for a bool or bool? value; with AllowIndeterminateStateByClick a nullable value cycles false, true, null.</summary>
    public class DxCheckBox<T> : ComponentBase
    {
        [Parameter] public T Checked { get; set; }
        [Parameter] public EventCallback<T> CheckedChanged { get; set; }
        [Parameter] public Expression<Func<T>> CheckedExpression { get; set; }
        [Parameter] public bool AllowIndeterminateStateByClick { get; set; }
        [Parameter] public CheckBoxContentAlignment Alignment { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public CheckType CheckType { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-checkbox form-check d-flex", Alignment == CheckBoxContentAlignment.Center ? "justify-content-center" : null, CssClass));
            b.OpenElement(2, "input");
            // CheckType is not read and a plain check box is drawn in every mode, while DevExpress
            // draws a switch for CheckType.Switch.
            b.AddAttribute(3, "type", "checkbox");
            b.AddAttribute(4, "class", "form-check-input");
            b.AddAttribute(5, "checked", Checked is true);
            // Only aria-checked marks the null state; the box itself looks unchecked, unlike the
            // DevExpress check box, which draws an indeterminate mark.
            b.AddAttribute(6, "aria-checked", Checked == null ? "mixed" : (Checked is true ? "true" : "false"));
            b.AddAttribute(7, "disabled", !Enabled);
            b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () =>
            {
                bool? next = AllowIndeterminateStateByClick && default(T) == null
                    ? Checked switch { null => false, true => null, _ => true }
                    : Checked is not true;
                Checked = (T)(object)next;
                return CheckedChanged.InvokeAsync(Checked);
            }));
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>Icon button placed in an editor's Buttons.</summary>
    public class DxEditorButton : ComponentBase
    {
        [Parameter] public string IconCssClass { get; set; }
        [Parameter] public string Tooltip { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "button");
            b.AddAttribute(1, "type", "button");
            b.AddAttribute(2, "class", Ui.Css("dxbl-edit-btn btn btn-sm px-1", CssClass));
            b.AddAttribute(3, "title", Tooltip);
            b.AddAttribute(4, "onclick", Click);
            b.AddEventStopPropagationAttribute(5, "onclick", true);
            b.OpenElement(6, "span");
            b.AddAttribute(7, "class", IconCssClass);
            b.CloseElement();
            b.CloseElement();
        }
    }
}
