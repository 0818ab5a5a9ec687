// Stands in for DevExpress Blazor: the combo box, list box and drop-down box editors.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    internal static class ListItems
    {
        public static string Text(object item, string textField) => (textField == null ? item : Ui.Field(item, textField))?.ToString();
        /// <summary>The item's ValueFieldName member, else the item itself, else its "Value" member.</summary>
        public static TValue Value<TValue>(object item, string valueField) => valueField != null && Ui.Field(item, valueField) is TValue v ? v : item is TValue t ? t : Ui.Field(item, "Value") is TValue w ? w : default;

        /// <summary>A transparent layer under an open drop-down; clicking it closes the drop-down.</summary>
        public static void Backdrop(RenderTreeBuilder b, int seq, object receiver, Action close)
        {
            b.OpenElement(seq, "div");
            b.AddAttribute(seq + 1, "style", "position:fixed;inset:0;z-index:1040");
            b.AddAttribute(seq + 2, "onclick", EventCallback.Factory.Create(receiver, close));
            b.AddEventStopPropagationAttribute(seq + 3, "onclick", true);
            b.CloseElement();
        }

        public static void Panel(RenderTreeBuilder b, int seq, string cssClass, DropDownWidthMode widthMode)
        {
            b.OpenElement(seq, "div");
            b.AddAttribute(seq + 1, "class", Ui.Css("dropdown-menu show p-0 overflow-auto", cssClass));
            b.AddAttribute(seq + 2, "style", "position:absolute;top:100%;left:0;z-index:1050;max-height:320px;" + (widthMode == DropDownWidthMode.EditorWidth ? "width:100%" : "min-width:100%"));
            b.AddEventStopPropagationAttribute(seq + 3, "onclick", true);
        }
    }

    /// <summary>Edit box with a drop-down list of Data items; picking one sets Value (the item or its ValueFieldName) and raises ValueChanged.</summary>
    public class DxComboBox<TData, TValue> : ComponentBase
    {
        [Parameter] public IEnumerable<TData> Data { get; set; }
        [Parameter] public TValue Value { get; set; }
        [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
        [Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }
        [Parameter] public string TextFieldName { get; set; }
        [Parameter] public string ValueFieldName { get; set; }
        [Parameter] public Expression<Func<string>> TextExpression { get; set; }
        [Parameter] public string NullText { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool ReadOnly { get; set; }
        [Parameter] public string DropDownBodyCssClass { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public RenderFragment<ComboBoxEditBoxDisplayTemplateContext<TData, TValue>> EditBoxDisplayTemplate { get; set; }
        [Parameter] public RenderFragment<ComboBoxItemDisplayTemplateContext<TData>> ItemDisplayTemplate { get; set; }
        [Parameter] public bool ShowDropDownButton { get; set; } = true;
        /// <summary>
        /// DevExpress can show a validation icon inside the editor for a validated field, but this
        /// stub never reads ShowValidationIcon and never draws one.
        /// </summary>
        [Parameter] public bool? ShowValidationIcon { get; set; }
        [Parameter] public ListSearchMode SearchMode { get; set; }
        [Parameter] public ListSearchFilterCondition SearchFilterCondition { get; set; }
        [Parameter] public DropDownWidthMode DropDownWidthMode { get; set; }
        [Parameter] public bool AllowUserInput { get; set; }
        [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; } = new();

        ElementReference input;
        bool open;
        string search;   // text typed to filter the list; null when not searching
        int updates;

        public void BeginUpdate() => updates++;
        public void EndUpdate() => updates = Math.Max(0, updates - 1);
        protected override bool ShouldRender() => updates == 0;
        public void ShowDropDown() { open = true; _ = InvokeAsync(StateHasChanged); }
        public Task FocusAsync() => Ui.Focus(input);

        bool Searchable => !ReadOnly && (AllowUserInput || SearchMode == ListSearchMode.AutoSearch);
        TData Selected => Data == null ? default : Data.FirstOrDefault(d => Equals(ListItems.Value<TValue>(d, ValueFieldName), Value));

        IEnumerable<TData> Items => string.IsNullOrEmpty(search) || Data == null ? Data ?? [] : Data.Where(d =>
        {
            var text = ListItems.Text(d, TextFieldName) ?? "";
            return SearchFilterCondition == ListSearchFilterCondition.Contains ? text.Contains(search, StringComparison.CurrentCultureIgnoreCase) : text.StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
        });

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            var selected = Selected;
            b.OpenElement(0, "div");
            b.AddMultipleAttributes(1, Attributes);
            b.AddAttribute(2, "id", Id);
            b.AddAttribute(3, "class", Ui.Css("dxbl-combobox position-relative d-flex align-items-center", CssClass));
            if (EditBoxDisplayTemplate != null && search == null)
            {
                b.OpenElement(4, "div");
                b.AddAttribute(5, "class", "flex-grow-1");
                b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
                b.AddEventStopPropagationAttribute(7, "onclick", true);
                b.AddContent(8, EditBoxDisplayTemplate(new(selected, Value)));
                b.CloseElement();
            }
            else
            {
                b.OpenElement(40, "input");
                b.AddAttribute(41, "class", Ui.Input);
                b.AddAttribute(42, "value", search ?? (selected != null ? ListItems.Text(selected, TextFieldName) : null));
                b.AddAttribute(43, "placeholder", NullText);
                b.AddAttribute(44, "readonly", !Searchable);
                b.AddAttribute(45, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { search = e.Value as string; open = true; }));
                b.AddAttribute(46, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                b.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (!Searchable) Toggle(); }));
                b.AddEventStopPropagationAttribute(48, "onclick", !Searchable);
                b.AddElementReferenceCapture(49, r => input = r);
                b.CloseElement();
            }
            if (ShowDropDownButton)
            {
                b.OpenElement(18, "button");
                b.AddAttribute(19, "type", "button");
                b.AddAttribute(20, "class", "btn btn-sm border-0 px-1 dropdown-toggle");
                b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
                b.AddEventStopPropagationAttribute(22, "onclick", true);
                b.CloseElement();
            }
            if (open && !ReadOnly)
            {
                ListItems.Backdrop(b, 23, this, Close);
                ListItems.Panel(b, 27, DropDownBodyCssClass, DropDownWidthMode);
                b.OpenElement(31, "ul");
                b.AddAttribute(32, "class", "list-unstyled m-0");
                foreach (var item in Items)
                {
                    b.OpenElement(33, "li");
                    b.AddAttribute(34, "class", Ui.Css("dropdown-item", Equals(item, selected) && selected != null ? "active" : null));
                    b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(item)));
                    if (ItemDisplayTemplate != null) b.AddContent(36, ItemDisplayTemplate(new(item)));
                    else b.AddContent(37, ListItems.Text(item, TextFieldName));
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        void Toggle() { if (!ReadOnly) open = !open; }
        void Close() { open = false; search = null; }

        /// <summary>
        /// DevExpress lets Up and Down arrows move the highlight through the list items. Here
        /// ArrowDown only opens the list, and Enter always picks the first item that passes the
        /// current search filter. For example, with items "Apple" and "Apricot" and the search
        /// "ap", Enter picks "Apple" and not the item the user may have meant.
        /// </summary>
        Task OnKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Escape") Close();
            else if (e.Key == "Enter" && open && Items.Any()) return Select(Items.First());
            else if (e.Key == "ArrowDown") open = true;
            return Task.CompletedTask;
        }

        Task Select(TData item)
        {
            Close();
            Value = ListItems.Value<TValue>(item, ValueFieldName);
            return ValueChanged.InvokeAsync(Value);
        }
    }

    /// <summary>List of Data items with single or multiple selection (optionally with check boxes); raises ValuesChanged.</summary>
    public class DxListBox<TData, TValue> : ComponentBase
    {
        [Parameter] public IEnumerable<TData> Data { get; set; }
        [Parameter] public IEnumerable<TValue> Values { get; set; }
        [Parameter] public EventCallback<IEnumerable<TValue>> ValuesChanged { get; set; }
        [Parameter] public Expression<Func<IEnumerable<TValue>>> ValuesExpression { get; set; }
        [Parameter] public string TextFieldName { get; set; }
        [Parameter] public string ValueFieldName { get; set; }
        /// <summary>
        /// DevExpress's virtual render mode draws only the rows in view. This stub ignores
        /// ListRenderMode and always renders one li for every item in Data.
        /// </summary>
        [Parameter] public ListRenderMode ListRenderMode { get; set; }
        [Parameter] public ListBoxSelectionMode SelectionMode { get; set; }
        [Parameter] public bool ShowCheckboxes { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "ul");
            b.AddAttribute(1, "class", Ui.Css("dxbl-list-box list-group", Enabled ? null : "opacity-50 pe-none"));
            foreach (var item in Data ?? [])
            {
                bool on = Values?.Contains(ListItems.Value<TValue>(item, ValueFieldName)) == true;
                b.OpenElement(2, "li");
                b.AddAttribute(3, "class", Ui.Css("list-group-item list-group-item-action", on ? "active" : null));
                b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(item)));
                if (ShowCheckboxes)
                {
                    b.OpenElement(5, "input");
                    b.AddAttribute(6, "type", "checkbox");
                    b.AddAttribute(7, "class", "form-check-input me-2 pe-none");
                    b.AddAttribute(8, "checked", on);
                    b.CloseElement();
                }
                b.AddContent(9, ListItems.Text(item, TextFieldName));
                b.CloseElement();
            }
            b.CloseElement();
        }

        Task Toggle(TData item)
        {
            var value = ListItems.Value<TValue>(item, ValueFieldName);
            var values = Values?.ToList() ?? [];
            if (SelectionMode == ListBoxSelectionMode.Single) values = [value];
            else if (!values.Remove(value)) values.Add(value);
            Values = values;
            return ValuesChanged.InvokeAsync(values);
        }
    }

    /// <summary>Read-only edit box showing QueryDisplayText(Value) with a drop-down built from DropDownBodyTemplate.</summary>
    public class DxDropDownBox : ComponentBase, IDropDownBox
    {
        [Parameter] public Func<DropDownBoxQueryDisplayTextContext, string> QueryDisplayText { get; set; }
        [Parameter] public DropDownWidthMode DropDownWidthMode { get; set; }
        [Parameter] public string CssClass { get; set; }
        [Parameter] public bool Enabled { get; set; } = true;
        [Parameter] public bool ShowDropDownButton { get; set; } = true;
        [Parameter] public object Value { get; set; }
        [Parameter] public EventCallback<object> ValueChanged { get; set; }
        [Parameter] public RenderFragment<DropDownBoxTemplateContext> DropDownBodyTemplate { get; set; }
        [Parameter] public RenderFragment Buttons { get; set; }

        bool open;
        int updates;

        object IDropDownBox.Value
        {
            get => Value;
            set { Value = value; _ = ValueChanged.InvokeAsync(value); }
        }
        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (--updates <= 0) { updates = 0; _ = InvokeAsync(StateHasChanged); } }
        protected override bool ShouldRender() => updates == 0;
        public void ShowDropDown() { if (Enabled) { open = true; _ = InvokeAsync(StateHasChanged); } }
        public void HideDropDown() { open = false; _ = InvokeAsync(StateHasChanged); }

        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", Ui.Css("dxbl-dropdown-box position-relative d-flex align-items-center", CssClass));
            b.OpenElement(2, "input");
            b.AddAttribute(3, "class", Ui.Input);
            b.AddAttribute(4, "readonly", true);
            b.AddAttribute(5, "disabled", !Enabled);
            b.AddAttribute(6, "value", QueryDisplayText != null ? QueryDisplayText(new(Value)) : Value?.ToString());
            b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { if (Enabled) open = !open; }));
            b.CloseElement();
            b.AddContent(8, Buttons);
            if (ShowDropDownButton)
            {
                b.OpenElement(9, "button");
                b.AddAttribute(10, "type", "button");
                b.AddAttribute(11, "class", "btn btn-sm border-0 px-1 dropdown-toggle");
                b.AddAttribute(12, "disabled", !Enabled);
                b.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => open = !open));
                b.CloseElement();
            }
            if (open)
            {
                ListItems.Backdrop(b, 14, this, () => open = false);
                ListItems.Panel(b, 18, null, DropDownWidthMode);
                b.AddContent(22, DropDownBodyTemplate?.Invoke(new(this)));
                b.CloseElement();
            }
            b.CloseElement();
        }
    }
}
