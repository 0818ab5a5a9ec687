/*
 * Provides a lookup text box that binds the integer key of a TModel record and lets the user pick
 * that record by typing or from a popup grid. Typed text is matched through
 * SelectBoxManager.GetSearch on the model's text column. The list button loads
 * SelectBoxManager.GetList, or CustomListAction, into a GridView inside a Popup. Both paths end by
 * updating Text, Value and SelectedObject and raising Selecting, ValueChanged and Selected. The
 * component routes its own TextChanged to OnTextChanged, so _isInternalChange is raised around
 * programmatic text updates to stop that handler from searching again. SelectFromList and
 * MultipleSelectFromList suspend in WaitAsync until EndWait runs from the OK, Cancel or
 * non-programmatic close paths.
 */
using QUAVINEXModels.Attributes;
using QUAVINEXModels.Interfaces;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Components.General
{
    /// <summary>
    /// Lets child content infer TModel from this component. The class extends DxTextBox, so the
    /// base class renders the actual input box.
    /// </summary>
    [CascadingTypeParameter(nameof(TModel))]
    public class QuavinexSelectBox<TModel> : DxTextBox where TModel : class, IBYMApiModel
    {
        [Inject] private IJSRuntime JS { get; set; }
        [Inject] private SelectBoxManager selectBoxManager { get; set; }
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Inject] private Client.Services.LoadingManager LoadingManager { get; set; }

        [CascadingParameter] private EditContext CascadedEditContext { get; set; }

        // ── Parameters ────────────────────────────────────────────────────────

        [Parameter] public int? Value { get; set; }
        [Parameter] public EventCallback<int?> ValueChanged { get; set; }
        /// <summary>
        /// Identity keys of the chosen records in multi-select mode. A record whose identity is
        /// null is stored as -1.
        /// </summary>
        [Parameter] public List<int> MultipleValues { get; set; } = new();

        /// <summary>
        /// The setter takes effect only when TModel has an input identity column; otherwise
        /// assignments are dropped and Kod stays null. A changed value goes through OnTextChanged
        /// exactly like typed text, so setting Kod can run a search, set Value and raise Selected.
        /// </summary>
        [Parameter]
        public string Kod
        {
            get => _kod;
            set
            {
                if (SelectBoxHelper.GetInputIdentityColumn(typeof(TModel)) != null)
                {
                    if (_kod == value) return;
                    _kod = value;
                    OnTextChanged(value);
                }
            }
        }
        [Parameter] public EventCallback<string> KodChanged { get; set; }
        [Parameter] public string HeaderText { get; set; }
        [Parameter] public bool IsMultipleSelect { get; set; } = false;
        [Parameter] public Action<List<TModel>> MultipleSelected { get; set; }
        [Parameter] public EventCallback<TModel> Selected { get; set; }
        [Parameter] public EventCallback<TModel> InitializedSelected { get; set; }
        [Parameter] public EventCallback<SelectBoxSelectingEventArgs<TModel>> Selecting { get; set; }
        [Parameter] public EventCallback<KeyboardEventArgs> KeyUp { get; set; }
        [Parameter] public Func<List<TModel>> CustomListAction { get; set; }
        [Parameter] public Func<int, TModel> CustomGetAction { get; set; }
        /// <summary>
        /// Shares storage with ViewOnly, so setting either parameter sets both.
        /// </summary>
        [Parameter] public bool DisableSelection { get => ViewOnly; set => ViewOnly = value; }
        [Parameter] public Expression<Func<TModel, string>> CustomTextExpression { get; set; }
        [Parameter] public bool TextOnly { get; set; }
        [Parameter] public bool ListOnly { get; set; }
        [Parameter] public bool ViewOnly { get; set; }
        [Parameter] public bool OnFocusSelectionVisible { get; set; }
        [Parameter] public Expression<Func<int?>> For { get; set; }

        // ── State ─────────────────────────────────────────────────────────────

        private Popup popup;
        /// <summary>
        /// Starts true, so the popup's loading panel covers the grid until a list-opening method
        /// sets it to false after the popup is shown.
        /// </summary>
        private bool gridLoading = true;
        private bool bindedValue = false;
        /// <summary>
        /// While true, OnTextChanged returns at once. This is needed because TextChanged is wired
        /// to OnTextChanged itself, and every programmatic text update would otherwise start a new
        /// search.
        /// </summary>
        private bool _isInternalChange = false;
        private GridView grid;
        private List<TModel> DataSource = new();
        private TModel SelectedObject;
        private bool LoadingPanelVisible;
        private bool selection;
        /// <summary>
        /// Holds the single completion handler added by WaitAsync; EndWait fires it.
        /// </summary>
        private EventHandler SelectionEvent;
        private bool? haveSearchColumn;

        private int? _value;
        private string _kod;

        /// <summary>
        /// Rebuilt each time the grid's column fragment renders. It is keyed by property name, so
        /// the cell template can find the attribute for the field it is drawing.
        /// </summary>
        private Dictionary<string, SelectBoxColumnAttribute> Columns { get; set; } = new();
        private FieldIdentifier? fieldIdentifier;
        private string TextExpressionValue { get; set; } = "";
        private SizeMode buttonSize => SizeMode.Medium;
        /// <summary>
        /// Computed on first read and cached in haveSearchColumn. CheckSearch receives the text
        /// column name, or an empty string when the model has no text column.
        /// </summary>
        private bool HaveSearchColumn => haveSearchColumn ??=
            selectBoxManager.CheckSearch<TModel>(SelectBoxHelper.GetTextColumn(typeof(TModel))?.Name ?? "");

        // ── Rendering ─────────────────────────────────────────────────────────

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Four layouts follow from the two flags. Neither flag set gives popup, overlay and
            // input. ListOnly alone gives only the popup. TextOnly alone gives the bare Text. Both
            // set renders nothing.
            if (!TextOnly)
            {
                __builder.OpenComponent<Popup>(0);
                __builder.AddAttribute(1, "MinWidth", "70vw");
                __builder.AddAttribute(2, "HeaderText", HeaderText);
                __builder.AddAttribute(3, "HeaderCssClass", "fs-4");
                __builder.AddAttribute(4, "Body", (RenderFragment<IPopupElementInfo>)PopupBody);
                __builder.AddAttribute(52, "FooterTemplate", (RenderFragment<IPopupElementInfo>)PopupFooter);
                // OK and Cancel close the popup programmatically and call EndWait themselves. Only
                // other close reasons release a pending WaitAsync here.
                __builder.AddAttribute(82, "Closing", EventCallback.Factory.Create<PopupClosingEventArgs>(this, e => { if (e.CloseReason != PopupCloseReason.Programmatically) EndWait(); }));
                __builder.AddComponentReferenceCapture(66, __value => popup = (Popup)__value);
                __builder.CloseComponent();
            }

            if (!TextOnly && !ListOnly)
            {
                // The overlay has no indicator or text; it only shades the input, which it targets
                // by the element id.
                __builder.OpenComponent<DxLoadingPanel>(67);
                __builder.AddAttribute(68, "IndicatorVisible", false);
                __builder.AddAttribute(69, "IndicatorAreaVisible", false);
                __builder.AddAttribute(70, "Text", "");
                __builder.AddAttribute(71, "ApplyBackgroundShading", true);
                __builder.AddAttribute(72, "PositionTarget", "#" + Id);
                __builder.AddAttribute(73, "Visible", LoadingPanelVisible);
                __builder.AddAttribute(74, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => LoadingPanelVisible = __value));
                __builder.CloseComponent();
                // Returning here skips the plain-text branch below, so the full editor and the
                // bare text never render together.
                __builder.AddContent(75, (RenderFragment)(baseBuilder => base.BuildRenderTree(baseBuilder)));
                return;
            }

            if (!ListOnly)
                __builder.AddContent(76, Text);
        }

        private RenderFragment PopupBody(IPopupElementInfo popupContext) => __builder2 =>
        {
            __builder2.OpenComponent<DxLoadingPanel>(5);
            __builder2.AddAttribute(6, "IsContentBlocked", true);
            __builder2.AddAttribute(7, "ApplyBackgroundShading", true);
            __builder2.AddAttribute(8, "IndicatorAreaVisible", false);
            __builder2.AddAttribute(9, "Text", "Satırlar Yükleniyor...");
            __builder2.AddAttribute(10, "Visible", gridLoading);
            __builder2.AddAttribute(11, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => gridLoading = __value));
            __builder2.AddAttribute(12, "ChildContent", (RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<GridView>(13);
                __builder3.AddAttribute(14, "style", "height: 54vh;");
                __builder3.AddAttribute(15, "ShowFilterRow", true);
                __builder3.AddAttribute(16, "VirtualScrollingEnabled", true);
                __builder3.AddAttribute(17, "CustomCellColumns", true);
                // In multi-select mode a row click does not select the row. Selection goes only
                // through the checkbox column, which toggles the grid's own selection.
                __builder3.AddAttribute(18, "SelectionMode", IsMultipleSelect ? GridSelectionMode.Multiple : GridSelectionMode.Single);
                __builder3.AddAttribute(19, "AllowSelectRowByClick", !IsMultipleSelect);
                __builder3.AddAttribute(20, "RowDoubleClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, DoubleClickedRow));
                __builder3.AddAttribute(21, "Data", DataSource);
                __builder3.AddAttribute(22, "Columns", (RenderFragment)(__builder4 =>
                {
                    if (IsMultipleSelect)
                    {
                        __builder4.OpenComponent<DxGridCommandColumn>(23);
                        __builder4.AddAttribute(24, "Width", "80px");
                        __builder4.AddAttribute(25, "HeaderTemplate", (RenderFragment<GridCommandColumnHeaderTemplateContext>)(context => __builder5 => { }));
                        __builder4.AddAttribute(26, "CellDisplayTemplate", (RenderFragment<GridCommandColumnCellDisplayTemplateContext>)(context => __builder5 =>
                        {
                            // The checkbox holds no state of its own. Its checked value is read
                            // from the grid on each render, and CheckedChanged toggles the grid
                            // selection through SelectRowInGrid.
                            bool status = grid?.IsRowSelected(context.VisibleIndex) ?? false;
                            __builder5.OpenComponent<DxCheckBox<bool>>(27);
                            __builder5.AddAttribute(28, "CheckType", CheckType.Checkbox);
                            __builder5.AddAttribute(29, "Checked", status);
                            __builder5.AddAttribute(30, "CheckedExpression", (Expression<Func<bool>>)(() => status));
                            __builder5.AddAttribute(31, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool _) => SelectRowInGrid(context.DataItem)));
                            __builder5.CloseComponent();
                        }));
                        __builder4.CloseComponent();
                    }

                    // Columns come from the SelectBoxColumnAttribute markings on TModel's
                    // properties.
                    var columns = SelectBoxHelper.GetColumns(typeof(TModel));
                    Columns = columns.ToDictionary(column => column.propertyName, column => column.attribute);

                    foreach (var column in columns)
                    {
                        __builder4.OpenComponent<DxGridDataColumn>(32);
                        __builder4.AddAttribute(33, "Caption", column.attribute.caption);
                        __builder4.AddAttribute(34, "FieldName", column.propertyName);
                        __builder4.AddAttribute(35, "Width", column.attribute.width);
                        __builder4.AddAttribute(36, "MinWidth", column.attribute.minWidth);
                        __builder4.AddAttribute(37, "Visible", column.attribute.visable);
                        __builder4.CloseComponent();
                    }
                }));
                __builder3.AddAttribute(38, "DataColumnCellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => __builder4 =>
                {
                    string fieldName = context.DataColumn.FieldName;
                    Columns.TryGetValue(fieldName, out var columnAttribute);
                    object columnValue = context.Value;
                    PropertyInfo columnProp = context.DataItem.GetType().GetProperty(fieldName);
                    Type selectBoxType = columnAttribute?.GetSelectBoxType();

                    // Columns whose attribute names another select box model are drawn as a nested
                    // text-only QuavinexSelectBox. It shows the looked-up text for the stored key
                    // instead of the raw integer.
                    if (selectBoxType != null && columnProp != null)
                    {
                        int seq = 0;
                        RenderFragment selectBox = selectBoxBuilder =>
                        {
                            // For example, if GetSelectBoxType returns some model type M, the
                            // nested component is QuavinexSelectBox<M>, given this cell's value as
                            // its Value.
                            var componentType = typeof(QuavinexSelectBox<>).MakeGenericType(selectBoxType);
                            selectBoxBuilder.OpenComponent(seq++, componentType);
                            selectBoxBuilder.AddAttribute(seq++, "CssClass", "d-flex p-0");
                            selectBoxBuilder.AddAttribute(seq++, "TextOnly", true);
                            // The cast succeeds only when the cell holds a boxed int or null.
                            selectBoxBuilder.AddAttribute(seq++, "Value", (int?)columnValue);
                            // A change in the nested box is written back into this row's data item
                            // through reflection.
                            selectBoxBuilder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? __value) => columnProp.SetValue(context.DataItem, __value)));
                            selectBoxBuilder.CloseComponent();
                        };

                        __builder4.OpenElement(45, "span");
                        __builder4.AddAttribute(46, "class", "d-block fs-6 h-100 ps-1 w-100");
                        __builder4.AddAttribute(47, "tabindex", "-1");
                        __builder4.OpenElement(48, "span");
                        __builder4.AddAttribute(49, "class", "align-items-center d-flex h-100 w-100");
                        __builder4.AddContent(50, selectBox);
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                    }
                    else
                    {
                        // The grid's right-alignment class is mapped to justify-content-end, so
                        // numeric columns stay right-aligned inside the flex span.
                        string alignClass = grid?.GetRenderHelper().GetTextAlignmentCssClass(context.DataColumn) == "dxbl-align-right" ? "justify-content-end" : "";
                        __builder4.OpenElement(39, "span");
                        __builder4.AddAttribute(40, "class", "d-block fs-6 h-100 ps-1 w-100");
                        __builder4.AddAttribute(41, "tabindex", "-1");
                        __builder4.OpenElement(42, "span");
                        __builder4.AddAttribute(43, "class", "align-items-center d-flex h-100 w-100 " + alignClass);
                        __builder4.AddContent(44, context.DisplayText);
                        __builder4.CloseElement();
                        __builder4.CloseElement();
                    }
                }));
                // The captured grid reference is what SelectedItem, ClickedButton and the checkbox
                // template read selection from; it is null until the popup body has rendered.
                __builder3.AddComponentReferenceCapture(51, __value => grid = (GridView)__value);
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        };

        private RenderFragment PopupFooter(IPopupElementInfo popupContext) => __builder2 =>
        {
            __builder2.OpenComponent<DxButton>(53);
            __builder2.AddAttribute(54, "CssClass", "ms-2");
            __builder2.AddAttribute(55, "SizeMode", buttonSize);
            __builder2.AddAttribute(56, "RenderStyle", ButtonRenderStyle.Primary);
            __builder2.AddAttribute(57, "Text", "Tamam");
            // Both footer buttons close the popup and then release any caller waiting in
            // WaitAsync.
            __builder2.AddAttribute(58, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ClickedOkButton()));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(59, "\r\n            ");
            __builder2.OpenComponent<DxButton>(60);
            __builder2.AddAttribute(61, "CssClass", "ms-2");
            __builder2.AddAttribute(62, "SizeMode", buttonSize);
            __builder2.AddAttribute(63, "RenderStyle", ButtonRenderStyle.Secondary);
            __builder2.AddAttribute(64, "Text", "İptal");
            __builder2.AddAttribute(65, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ClickedCancelButton()));
            __builder2.CloseComponent();
        };

        // ── Lifecycle ─────────────────────────────────────────────────────────

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
        }

        protected override void OnInitialized()
        {
            // bindedValue is never set to true in this class, so Text always starts empty here.
            if (!bindedValue)
                Text = "";

            // The default class is applied only when the consumer supplied none.
            CssClass ??= "d-flex quavinex-text-input";

            if (!TextOnly)
            {
                // Adds the list button that opens the popup grid; text-only mode has no popup, so
                // it gets no button.
                Buttons = __builder =>
                {
                    __builder.OpenComponent<DxEditorButton>(77);
                    __builder.AddAttribute(78, "IconCssClass", "editor-icon editor-icon-more");
                    __builder.AddAttribute(79, "Tooltip", "Listeden Seç");
                    __builder.AddAttribute(80, "CssClass", "ps-2 border-0");
                    __builder.AddAttribute(81, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ClickedButton));
                    __builder.CloseComponent();
                };
            }

            // In multi-select mode the box shows a summary built from the number of selected keys
            // rather than a record's text.
            if (IsMultipleSelect)
                Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count);

            // The base editor gets an expression over Text when the consumer supplied none.
            TextExpression ??= () => Text;
            // Both user typing and the internal TextChanged.InvokeAsync calls below end up in
            // OnTextChanged.
            TextChanged = EventCallback.Factory.Create<string>(this, OnTextChanged);

            // Validation styling is hooked up only when both a For expression and a cascaded
            // EditContext exist.
            if (For is not null && CascadedEditContext is not null)
            {
                fieldIdentifier = FieldIdentifier.Create(For);
                CascadedEditContext.OnFieldChanged += HandleFieldChanged;
                CascadedEditContext.OnValidationRequested += HandleValidationRequest;
            }

            ShowValidationIcon = false;
            base.OnInitialized();
        }

        protected override async Task OnInitializedAsync()
        {
            // A record can already be found before initialization, for example when the Kod setter
            // searched during parameter assignment. That record is reported once through
            // InitializedSelected.
            if (Value is not null && SelectedObject is not null)
                await InitializedSelected.InvokeAsync(SelectedObject);

            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                if (!bindedValue && SelectedObject is not null)
                {
                    await Selected.InvokeAsync(SelectedObject);
                }

                // Typing-driven search is enabled only when the model supports search and the box
                // is not view-only. The input is made editable, and the JS helper gets a reference
                // to this instance so it can call KeyUpQuavinexSelectBoxComp for the given input
                // id.
                if (HaveSearchColumn && !ViewOnly)
                {
                    ReadOnly = false;
                    await JS.InvokeVoidAsync("quavinexSelectBoxCompKeyUp", DotNetObjectReference.Create(this), InputId);

                    await InvokeAsync(StateHasChanged);
                }
            }
            else
            {
                // After later renders, the multi-select summary is rebuilt if Text has drifted
                // from it. This happens, for example, when a parent replaced MultipleValues. The
                // flag keeps the write from being treated as a search, and TextChanged then
                // notifies listeners.
                if (IsMultipleSelect && Text != SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count))
                {
                    _isInternalChange = true;
                    Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count);
                    _isInternalChange = false;
                    await TextChanged.InvokeAsync(Text);
                }
            }

            await base.OnAfterRenderAsync(firstRender);
        }

        // ── Validation ────────────────────────────────────────────────────────

        private void HandleFieldChanged(object sender, FieldChangedEventArgs e)
        {
            // Adds or removes the invalid CSS class according to whether the EditContext holds
            // messages for this component's field. Changes to other fields are ignored.
            if (e.FieldIdentifier.Equals(fieldIdentifier) && fieldIdentifier.HasValue)
            {
                var hasError = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any();
                if (hasError && !CssClass.Contains("invalid"))
                    CssClass += " invalid";
                else if (!hasError && CssClass.Contains("invalid"))
                    CssClass = CssClass.Replace("invalid", "");
            }
        }

        /// <summary>
        /// Applies the same class toggle as HandleFieldChanged when the whole form is validated.
        /// </summary>
        private void HandleValidationRequest(object sender, ValidationRequestedEventArgs e)
        {
            if (fieldIdentifier.HasValue)
            {
                var hasError = CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any();
                if (hasError && !CssClass.Contains("invalid"))
                    CssClass += " invalid";
                else if (!hasError && CssClass.Contains("invalid"))
                    CssClass = CssClass.Replace("invalid", "");
            }
        }

        // ── Events ────────────────────────────────────────────────────────────

        protected virtual async Task OnTextChanged(string val)
        {
            if (_isInternalChange) return;

            // Empty text clears the selection and raises Selecting with a null model. This cannot
            // be cancelled, because Clear has already run.
            if (string.IsNullOrEmpty(val))
            {
                Clear();
                await Selecting.InvokeAsync(new SelectBoxSelectingEventArgs<TModel>(null));
                return;
            }

            var col = SelectBoxHelper.GetTextColumn(typeof(TModel));
            // The text is looked up against the model's text column. When the model has no text
            // column, a null column name is passed.
            var result = selectBoxManager.GetSearch<TModel>(col?.Name, val);

            // When nothing matches, SelectedObject becomes null while Text and Value keep what
            // they held.
            SelectedObject = result;

            if (result is not null)
            {
                var selectingEventArgs = new SelectBoxSelectingEventArgs<TModel>(SelectedObject);
                await Selecting.InvokeAsync(selectingEventArgs);

                // A Selecting handler can veto the match; Text, Value and Selected are then left
                // untouched.
                if (selectingEventArgs.Cancel)
                    return;

                _isInternalChange = true;
                // Replaces the typed text with the matched record's text-column value. Text
                // becomes null if that value is not a string.
                await TextChanged.InvokeAsync(Text = col?.GetValue(result) as string);
                _isInternalChange = false;

                await ValueChanged.InvokeAsync(Value = SelectBoxHelper.GetIdentityColumnValue(result));
                await Selected.InvokeAsync(result);
            }
        }

        protected virtual async Task ClickedButton()
        {
            // Opens the list only when selection is allowed, the component has an input, and the
            // box is not read-only.
            if (!DisableSelection && !TextOnly && !ReadOnly)
            {
                // The list is reloaded on every opening, and a null result from either source
                // becomes an empty list.
                DataSource = CustomListAction == null
                    ? selectBoxManager.GetList<TModel>() ?? new()
                    : CustomListAction() ?? new();

                await (popup?.Show() ?? Task.CompletedTask);

                // Pre-checks rows whose identity is in MultipleValues. For example, with
                // MultipleValues [3, 7], rows with identity 3 or 7 start checked, and a row with a
                // null identity matches only if -1 is in the list.
                if (IsMultipleSelect && grid != null)
                {
                    await grid.DeselectAllAsync();
                    grid.SelectDataItems(DataSource.Where(item => MultipleValues.Contains(SelectBoxHelper.GetIdentityColumnValue(item) ?? -1)), true);
                }

                // Hides the grid's loading panel once the data is in place.
                gridLoading = false;
            }
        }

        protected virtual async Task ClickedCancelButton() { await Cancel(); EndWait(); }
        /// <summary>
        /// The selection is applied before EndWait, so a waiting SelectFromList returns the updated
        /// SelectedObject.
        /// </summary>
        protected virtual async Task ClickedOkButton() { await SelectedItem(); EndWait(); }

        protected virtual async Task DoubleClickedRow(GridRowClickEventArgs e)
        {
            // The double-clicked row is selected first, so SelectedItem reads that row and not an
            // earlier selection.
            grid?.SelectRow(e.VisibleIndex, true);
            await ClickedOkButton();
        }

        protected virtual async Task SelectedItem()
        {
            if (IsMultipleSelect)
            {
                // Collects every checked row; an empty list is used when the grid has not
                // rendered.
                List<TModel> result = grid?.SelectedDataItems?.OfType<TModel>().ToList() ?? new();
                await popup?.Close();

                // Replaces the key list with the checked rows' identities, mapping null identities
                // to -1.
                MultipleValues = result.Select(item => SelectBoxHelper.GetIdentityColumnValue(item) ?? -1).ToList();
                _isInternalChange = true;
                await TextChanged.InvokeAsync(Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count));
                _isInternalChange = false;

                MultipleSelected?.Invoke(result);
                // Selected receives only the first chosen record, or null when none were checked.
                await Selected.InvokeAsync(result.FirstOrDefault());
            }
            else
            {
                // The single selection is read before the popup closes, while the grid reference
                // is still valid.
                SelectedObject = grid?.SelectedDataItem as TModel;
                await popup?.Close();

                if (SelectedObject is not null)
                {
                    var selectingEventArgs = new SelectBoxSelectingEventArgs<TModel>(SelectedObject);
                    await Selecting.InvokeAsync(selectingEventArgs);

                    if (selectingEventArgs.Cancel)
                        return;

                    var newVal = SelectBoxHelper.GetIdentityColumnValue(SelectedObject);

                    // When the same record is chosen again, Text and Value are left alone, but
                    // Selected is still raised below.
                    if (Value != newVal)
                    {
                        _isInternalChange = true;
                        var col = SelectBoxHelper.GetTextColumn(typeof(TModel));
                        await TextChanged.InvokeAsync(Text = col?.GetValue(SelectedObject) as string);
                        _isInternalChange = false;

                        await ValueChanged.InvokeAsync(Value = newVal);
                    }

                    await Selected.InvokeAsync(SelectedObject);
                }
                else
                {
                    // Confirming with no row selected clears the current value.
                    Clear();
                }
            }
        }

        protected virtual async Task Cancel()
        {
            // Emptying the list is why MultipleSelectFromList returns an empty list after Cancel.
            DataSource.Clear();
            await popup?.Close();
        }

        // ── Public API ────────────────────────────────────────────────────────

        public virtual async Task<TModel> SelectFromList()
        {
            // Unlike ClickedButton, this entry point does not check ReadOnly.
            if (!DisableSelection && !TextOnly)
            {
                DataSource = CustomListAction == null
                    ? selectBoxManager.GetList<TModel>() ?? new()
                    : CustomListAction() ?? new();

                await (popup?.Show() ?? Task.CompletedTask);

                gridLoading = false;
                await InvokeAsync(StateHasChanged);
                // Suspends until OK, Cancel, a user close, or a cancelled Enter search calls
                // EndWait.
                await WaitAsync();
            }
            // Returns whatever SelectedObject holds when the wait ends, which is also its earlier
            // value when the popup was cancelled.
            return SelectedObject;
        }

        public virtual async Task<List<TModel>> MultipleSelectFromList()
        {
            if (!DisableSelection && !TextOnly)
            {
                DataSource = CustomListAction == null
                    ? selectBoxManager.GetList<TModel>() ?? new()
                    : CustomListAction() ?? new();

                await (popup?.Show() ?? Task.CompletedTask);

                if (IsMultipleSelect && grid != null)
                {
                    await grid.DeselectAllAsync();
                    grid.SelectDataItems(DataSource.Where(item => MultipleValues.Contains(SelectBoxHelper.GetIdentityColumnValue(item) ?? -1)), true);
                }

                gridLoading = false;
                await InvokeAsync(StateHasChanged);
                await WaitAsync();

                // Rebuilds the result from the current list and key list. After Cancel the list is
                // empty, so an empty list comes back.
                return DataSource.Where(item => MultipleValues.Contains(SelectBoxHelper.GetIdentityColumnValue(item) ?? -1)).ToList();
            }

            // Returns null, not an empty list, when selection is disabled or the component has no
            // input.
            return null;
        }

        public virtual void Clear()
        {
            // Resets both selection modes together; in multi-select mode the summary is rebuilt
            // for a count of zero.
            MultipleValues = new List<int>();

            if (IsMultipleSelect)
                Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count);
            else
                Text = null;

            Value = null;

            // The flag stops the TextChanged call from running OnTextChanged's empty-text branch,
            // which would call Clear again.
            _isInternalChange = true;
            TextChanged.InvokeAsync(Text);
            _isInternalChange = false;
            ValueChanged.InvokeAsync(Value);
        }

        [JSInvokable]
        public async Task KeyUpQuavinexSelectBoxComp(KeyboardEventArgs e)
        {
            // Every key from the JS listener is forwarded; only Enter goes on to search.
            await KeyUp.InvokeAsync(e);

            // Enter searches the current Text against the text column, like the typing path but
            // triggered explicitly.
            if (e.Key == "Enter" && HaveSearchColumn)
            {
                var col = SelectBoxHelper.GetTextColumn(typeof(TModel));
                SelectedObject = selectBoxManager.GetSearch<TModel>(col?.Name, Text);

                if (SelectedObject is not null)
                {
                    var selectingEventArgs = new SelectBoxSelectingEventArgs<TModel>(SelectedObject);
                    await Selecting.InvokeAsync(selectingEventArgs);

                    if (selectingEventArgs.Cancel)
                    {
                        // A vetoed Enter search also releases any caller waiting in WaitAsync.
                        EndWait();
                        return;
                    }

                    _isInternalChange = true;
                    await TextChanged.InvokeAsync(Text = col?.GetValue(SelectedObject) as string);
                    _isInternalChange = false;

                    await ValueChanged.InvokeAsync(Value = SelectBoxHelper.GetIdentityColumnValue(SelectedObject));
                    await Selected.InvokeAsync(SelectedObject);
                }
            }
        }

        // ── Grid helpers ──────────────────────────────────────────────────────

        protected virtual void SelectRowInGrid(object obj)
        {
            if (grid is not null)
            {
                // Toggles the row's selection; the true argument to SelectDataItem keeps the other
                // selected rows.
                if (grid.IsDataItemSelected(obj)) grid.DeselectDataItem(obj);
                else grid.SelectDataItem(obj, true);
            }
        }

        private async Task WaitAsync()
        {
            // Continuations run asynchronously, so the awaiting caller does not resume inline
            // inside EndWait's event invocation.
            var waitHandle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            SelectionEvent += (sender, args) =>
            {
                // The handler clears SelectionEvent before completing, so a later EndWait with no
                // wait pending does nothing.
                SelectionEvent = null;
                waitHandle.TrySetResult();
            };
            await waitHandle.Task;
        }

        /// <summary>
        /// Does nothing when no WaitAsync is pending.
        /// </summary>
        private void EndWait() => SelectionEvent?.Invoke(this, EventArgs.Empty);
    }
}
