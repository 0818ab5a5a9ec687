/*
 * A DevExpress text box that stands for one record, or for a set of records, chosen on a separate
 * tab page. `Value` holds the chosen record's integer identity and `Text` shows its display text.
 * The button, F3 or `TriggerButtonClick` runs `OpenPopupPage`, which appends `PopupItemSelected`
 * or `PopupItemSelectedList` to `PageFunctions` and asks the tab layout to open `TPage`. When
 * `Value` arrives changed as a parameter, `OnParametersSetAsync` reloads `SelectedObject`, raises
 * `Selected` and refreshes `Text`. Edit-context events add or remove an `invalid` CSS class, and
 * an optional info tooltip is shown by hover or click, placed by injected JavaScript and hidden by
 * a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using QUAVINEXModels.Interfaces;
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using System.Linq;
using Client.Components.Resources;
using System.Threading.Tasks;

namespace Client.Components.General;

public partial class QuavinexPageSelectBox<TModel, TPage> : DxTextBox, IDisposable
    where TPage : ComponentBase, ITabLayoutPage where TModel : class, IBYMApiModel
{
    /// <summary>
    /// Validation wiring happens only when both this context and `For` are present at
    /// initialization.
    /// </summary>
    [CascadingParameter]
    private EditContext CascadedEditContext { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    /// <summary>
    /// `PopupItemSelectedList` clears and refills this same list instance, and `OpenPopupPage`
    /// passes the instance to the picker page, so both sides see one list.
    /// </summary>
    [Parameter]
    public List<int> MultipleValues { get; set; } = new List<int>();

    [Inject]
    private TabLayoutManager TabPageManager { get; set; }

    [Inject]
    private SelectBoxManager selectBoxManager { get; set; }

    [Inject]
    IStringLocalizer<Resource> Localizer { get; set; }


    [Inject]
    private PermissionManager permissionManager { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private ShortcutManager ShortcutManager { get; set; }

    [Inject]
    private LoadingManager LoadingManager { get; set; }

    [Parameter]
    public TPage TPage_ { get; set; }

    [Parameter]
    public string DivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";

    [Parameter]
    public string NewDivCssClass { get; set; } = "align-items-center d-flex form-floating pb-2 w-100";

    [Parameter]
    public string LabelCssClass { get; set; } = "col-4 text-start quavinex-default-input-text me-3";

    [Parameter]
    public bool InGrid { get; set; } = false;

    [Parameter]
    public bool ListOnly { get; set; } = false;

    [Parameter]
    public ITabLayoutPage CurrentPage { get; set; }

    [Parameter]
    public EventCallback<TModel> Selected { get; set; }

    [Parameter]
    public EventCallback<TModel> InitializedSelected { get; set; }

    [Parameter]
    public EventCallback<SelectBoxSelectingEventArgs<TModel>> Selecting { get; set; }

    [Parameter]
    public EventCallback<KeyboardEventArgs> KeyUp { get; set; }

    /// <summary>
    /// Null means nothing is selected. For models whose identity column does not allow zero,
    /// `OnParametersSetAsync` turns 0 into null.
    /// </summary>
    [Parameter]
    public Int32? Value { get; set; } = null;

    [Parameter]
    public string TextFieldName { get; set; }

    [Parameter]
    public EventCallback<Int32?> ValueChanged { get; set; }

    [Parameter]
    public Func<List<TModel>> CustomListAction { get; set; }

    /// <summary>
    /// When set, this replaces `selectBoxManager.Get` for loading `SelectedObject` from `Value`. A
    /// null `Value` is passed as 0.
    /// </summary>
    [Parameter]
    public Func<int, TModel> CustomGetAction { get; set; }

    [Parameter]
    public Func<string, TModel> CustomTextGetAction { get; set; }

    [Parameter]
    public bool IsMultipleSelect { get; set; } = false;

    [Parameter]
    public Action<List<TModel>> MultipleSelected { get; set; }

    /// <summary>
    /// The last `Value` that `OnParametersSetAsync` processed. Comparing against it means the
    /// reload and the `Selected` callback run only when the parameter actually changes.
    /// </summary>
    private Int32? _value = null;

    [Parameter]
    public Expression<Func<Int32?>> For { get; set; }

    [Parameter]
    public string Label { get; set; } = null;

    [Parameter]
    public string InfoTooltip { get; set; } = null;

    /// <summary>
    /// `OpenPopupPage` appends the selection callback to this list each time it runs.
    /// </summary>
    [Parameter]
    public List<Func<object, Task>> PageFunctions { get; set; } = new List<Func<object, Task>>();

    [Parameter]
    public string LabelFor { get; set; }

    /// <summary>
    /// Passed on to `OpenPage`. In multiple mode, any existing `MultipleValues` entry is replaced
    /// by the current list.
    /// </summary>
    [Parameter]
    public (string, object)[] PageParameters { get; set; }

    // Ensure IDs are unique in case there are many inputs on page
    private string id { get; set; } = GenerateGuid();

    /// <summary>
    /// Bound two-way to the `DxLoadingPanel`'s `Visible` through `VisibleChanged`.
    /// </summary>
    private bool LoadingPanelVisible = false;

    private bool disableInputSelection = false;

    private bool showTooltip = false;

    /// <summary>
    /// Non-null while the tooltip is pinned by a click, so mouse leave does not hide it. The
    /// instance also serves as the token that `HideTooltipAfterDelay` compares against.
    /// </summary>
    private Timer tooltipTimer;
    private TModel SelectedObject;

    private bool _isInternalChange = false;

    /// <summary>
    /// Builds one of three layouts: nothing when `ListOnly`; only the base text box when `InGrid`;
    /// otherwise a wrapper div holding a loading panel, the base editor, an optional floating label
    /// with a "?" icon, and a fixed-position tooltip div.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (ListOnly)
        {
            return;
        }

        if (InGrid)
        {
            // Wrapping the base render in a `RenderFragment` puts it in its own region, so the
            // base editor's sequence numbers cannot clash with the ones used here.
            builder.AddContent(0, (RenderFragment)(inner => base.BuildRenderTree(inner)));
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", NewDivCssClass);
        builder.AddAttribute(3, "style", "position: relative; width: 100%; margin-bottom:0.4rem; margin-top:0.4rem;");
        // The handler sits on the wrapper, so F3 pressed in the inner input reaches it by
        // bubbling. In grid mode there is no wrapper, so `OnInitialized` puts the handler into
        // `Attributes` instead.
        builder.AddAttribute(4, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));

        builder.OpenComponent<DxLoadingPanel>(5);
        builder.AddComponentParameter(6, "IndicatorVisible", false);
        builder.AddComponentParameter(7, "IndicatorAreaVisible", false);
        builder.AddComponentParameter(8, "Text", "");
        builder.AddComponentParameter(9, "ApplyBackgroundShading", true);
        // The shading is placed over the element whose id is the base editor's `Id`.
        builder.AddComponentParameter(10, "PositionTarget", "#" + Id);
        builder.AddComponentParameter(11, "Visible", LoadingPanelVisible);
        builder.AddComponentParameter(12, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool visible) => LoadingPanelVisible = visible));
        builder.CloseComponent();

        builder.AddContent(13, (RenderFragment)(inner => base.BuildRenderTree(inner)));

        if (!string.IsNullOrEmpty(Label))
        {
            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "for", Id);
            builder.AddAttribute(16, "class", "quavinex-floating-label");
            builder.AddEventStopPropagationAttribute(17, "onclick", false);

            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "label-text");
            builder.AddContent(20, Label);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "tooltip-background");

                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "tooltip-icon");
                builder.AddAttribute(25, "id", "tooltip-icon-" + id);
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleTooltipClick));
                // Stops the icon click from bubbling to the label and the wrapper above it.
                builder.AddEventStopPropagationAttribute(27, "onclick", true);
                builder.AddAttribute(28, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, ShowTooltipHandler));
                builder.AddAttribute(29, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, HideTooltipHandler));
                builder.AddContent(30, "?");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(InfoTooltip))
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "id", "tooltip-" + id);
            // The `show` class follows `showTooltip`. `left` and `top` for the fixed position are
            // set by the script defined in `OnAfterRenderAsync`.
            builder.AddAttribute(33, "class", "global-tooltip " + (showTooltip ? "show" : ""));
            builder.AddAttribute(34, "style", "position: fixed; z-index: 999999;");
            builder.AddContent(35, InfoTooltip);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    public void Dispose()
    {
        // Unsubscribes under the same condition that `OnInitialized` used to subscribe, because
        // `fieldIdentifier` is set only when `For` and the context are both non-null.
        tooltipTimer?.Dispose();
        if (fieldIdentifier.HasValue && CascadedEditContext != null)
        {
            CascadedEditContext.OnFieldChanged -= HandleFieldChanged;
            CascadedEditContext.OnValidationRequested -= HandleValidationRequest;
        }
    }

    /// <summary>
    /// Builds 12 characters, each picked from the 26 lowercase letters. The result is therefore
    /// usable both in element ids and as part of the JavaScript name `window.initTooltip_{id}`.
    /// </summary>
    private static string GenerateGuid()
    {
        var random = new Random();
        const string chars = "abcdefghijklmnopqrstuvwxyz";
        var guid = new string(Enumerable.Repeat(chars, 12)
            .Select(s => s[random.Next(s.Length)]).ToArray());
        return guid;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Example: `Value` 0 with `_value` null becomes null, matches `_value`, and no lookup or
        // callback runs.
        if (!SelectBoxHelper.GetIdentityColumnAllowZero(typeof(TModel)))
        {
            if (Value == 0)
            {
                Value = null;
            }
        }

        // Trace: `Value` 5 with `_value` null loads record 5, raises `Selected`, updates `Text`
        // and `TextChanged` if the display text differs, then notifies the edit context.
        if (Value != _value)
        {
            _value = Value;
            if (CustomGetAction == null)
            {
                SelectedObject = selectBoxManager.Get<TModel>(Value ?? 0);
            }
            else
            {
                SelectedObject = CustomGetAction.Invoke(Value ?? 0);
            }

            await Selected.InvokeAsync(SelectedObject);

            var newTextValue = GetTextValue();
            if (Text != newTextValue)
            {
                _isInternalChange = true;
                Text = newTextValue;
                // `TextChanged` is bound to `OnTextChanged` in `OnInitialized`, so this call runs
                // that handler too.
                await TextChanged.InvokeAsync(Text);
                _isInternalChange = false;
                StateHasChanged();
            }

            if (fieldIdentifier.HasValue)
            {
                // Raises `OnFieldChanged`, which reaches `HandleFieldChanged` and refreshes the
                // `invalid` class.
                CascadedEditContext.NotifyFieldChanged(fieldIdentifier.Value);
            }
        }

        await base.OnParametersSetAsync();
    }

    /// <summary>
    /// Called back by the picker page. Null clears the selection and refreshes the validation
    /// styling. A record goes through the optional `Selecting` veto before `Value`,
    /// `SelectedObject` and `Text` are set.
    /// </summary>
    public async Task PopupItemSelected<TData>(TData data)
    {
        if (data == null)
        {
            Value = null;
            await ValueChanged.InvokeAsync(null);
            Text = GetTextValue();
            if (CascadedEditContext is not null)
            {
                // On this nullable struct, the comparison with null is the same as a `HasValue`
                // check.
                if (fieldIdentifier != null)
                {
                    CascadedEditContext.NotifyValidationStateChanged();
                    if (CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any())
                    {
                        if (!CssClass.Contains("invalid"))
                        {
                            CssClass += " invalid";
                        }
                    }
                    else
                    {
                        if (CssClass.Contains("invalid"))
                        {
                            // `Replace` removes every occurrence of the text `invalid` from the
                            // class string.
                            CssClass = CssClass.Replace("invalid", "");
                        }
                    }
                }
            }
            return;
        }

        if (Selecting.HasDelegate)
        {
            // The record is cast with `as`, so data of another type reaches the handler as null.
            // Setting `Cancel` leaves `Value` and `Text` unchanged.
            var selectingEventArgs = new SelectBoxSelectingEventArgs<TModel>(data as TModel);
            await Selecting.InvokeAsync(selectingEventArgs);
            if (selectingEventArgs.Cancel)
                return;
        }
        Value = SelectBoxHelper.GetIdentityColumnValue(data);
        await ValueChanged.InvokeAsync(Value);
        SelectedObject = data as TModel;
        await Selected.InvokeAsync(SelectedObject);

        Text = GetTextValue();
        StateHasChanged();
    }

    /// <summary>
    /// Acts only in multiple mode and only when the data is a `List&lt;TModel&gt;`; anything else
    /// is ignored.
    /// </summary>
    public async Task PopupItemSelectedList(object data)
    {
        if (IsMultipleSelect)
        {
            if (data is List<TModel> items)
            {
                MultipleValues.Clear();
                // Null identities map to -1 and are then dropped. Example: records with ids 3,
                // null and 7 give `MultipleValues` [3, 7], and `Text` is built from the count 2.
                MultipleValues.AddRange(items.Select(l => SelectBoxHelper.GetIdentityColumnValue(l) ?? -1)
                    .Where(id => id != -1));
                _isInternalChange = true;
                Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count);
                _isInternalChange = false;
                await TextChanged.InvokeAsync(Text);

                MultipleSelected?.Invoke(items);
                // Raises `SelectionEvent` if any handler is attached.
                EndWait();
            }
        }
    }

    protected override void OnInitialized()
    {
        // Supplies a default class when none is given and appends `form-control` only once.
        CssClass = CssClass ?? "d-flex quavinex-text-input";
        if (!CssClass.Contains("form-control"))
        {
            CssClass += " form-control";
        }

        // A single editor button whose click opens the picker page.
        Buttons = builder =>
        {
            builder.OpenComponent<DxEditorButton>(0);
            builder.AddComponentParameter(1, "IconCssClass", "editor-icon editor-icon-more");
            builder.AddComponentParameter(2, "Tooltip", "Listeden Seç");
            builder.AddComponentParameter(3, "CssClass", "ps-2 border-0");
            builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPopupPage));
            builder.CloseComponent();
        };

        if (IsMultipleSelect)
        {
            // In multiple mode, the text shows a summary built from the count of preselected ids.
            Text = SelectBoxHelper.GetMultipleTextColumnValue(typeof(TModel), MultipleValues.Count);
        }

        if (TextExpression is null)
        {
            TextExpression = () => Text;
        }

        // Replaces any `TextChanged` passed in, so both user edits and the programmatic
        // `TextChanged` calls in this class go through `OnTextChanged`.
        TextChanged = EventCallback.Factory.Create<string>(this, OnTextChanged);
        if (For != null && CascadedEditContext != null)
        {
            fieldIdentifier = FieldIdentifier.Create(For);
            CascadedEditContext.OnFieldChanged += HandleFieldChanged;
            CascadedEditContext.OnValidationRequested += HandleValidationRequest;
        }

        // Validity is shown through the `invalid` CSS class rather than the editor's icon.
        ShowValidationIcon = false;
        if (InGrid)
        {
            // The attributes are copied into a new dictionary, so the caller's dictionary is not
            // changed when `onkeydown` is added.
            var attributes = Attributes != null
                ? new Dictionary<string, object>(Attributes)
                : new Dictionary<string, object>();
            attributes["onkeydown"] = EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown);
            Attributes = attributes;
        }

        base.OnInitialized();
    }

    protected async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "F3")
        {
            await OpenPopupPage();
        }
    }

    /// <summary>
    /// After the first render, when a tooltip exists, defines a per-instance function that sets the
    /// icon's `onmouseenter` to position the tooltip. For example, an icon at top 100 with height
    /// 20 and a tooltip 40 high gives top = 100 − 20 + 10 = 90 px, with left at the icon's right
    /// edge plus 10 px.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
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
    /// In grid mode, typed text is matched to a record, and a match sets `Value` and raises
    /// `Selected`. When there is no match, `Value` stays as it was.
    /// </summary>
    protected virtual async Task OnTextChanged(string val)
    {
        Text = val;
        if (InGrid is true)
        {
            var selectedObjectByText = GetValueByTextFields(val);
            if (selectedObjectByText != null)
            {
                Value = SelectBoxHelper.GetIdentityColumnValue(selectedObjectByText);
                await ValueChanged.InvokeAsync(Value);

                if (Selected.HasDelegate)
                {
                    await Selected.InvokeAsync(selectedObjectByText);
                }
            }
        }
    }

    public virtual async Task OpenPopupPage()
    {
        // Read-only editors never open the picker.
        if (ReadOnly) return;
        if (IsMultipleSelect)
        {
            PageFunctions.Add(PopupItemSelectedList);
        }
        else
        {
            PageFunctions.Add(PopupItemSelected);
        }

        // If no tab layout is returned, nothing opens, but the callback has already been appended.
        var tabPageLayout = TabPageManager.GetTabLayout();
        if (tabPageLayout is not null)
        {
            if (IsMultipleSelect)
            {
                if (PageParameters == null)
                {
                    PageParameters = new[] { ("MultipleValues", (object)MultipleValues) };
                }
                else
                {
                    // Removes the old entry before appending, so exactly one `MultipleValues` pair
                    // is passed.
                    PageParameters = PageParameters
                        .Where(l => l.Item1 != "MultipleValues")
                        .ToArray();

                    PageParameters = PageParameters.Append(("MultipleValues", (object)MultipleValues)).ToArray();
                }
            }

            if (PageParameters != null)
            {
                await tabPageLayout.OpenPage<TPage>(CurrentPage, true, PageParameters);
            }
            else
            {
                await tabPageLayout.OpenPage<TPage>(CurrentPage, true);
            }
        }
    }

    /// <summary>
    /// `Selecting` receives null args here, so there is no `Cancel` to read. `Text` and
    /// `SelectedObject` are left for `OnParametersSetAsync` to update when `Value` next arrives as
    /// a parameter.
    /// </summary>
    public virtual async Task Clear()
    {
        if (Selecting.HasDelegate)
        {
            await Selecting.InvokeAsync(null);
        }

        Value = null;
        await ValueChanged.InvokeAsync(Value);
    }

    /// <summary>
    /// Created from `For` in `OnInitialized`. Having a value gates all validation styling and the
    /// unsubscription in `Dispose`.
    /// </summary>
    FieldIdentifier? fieldIdentifier = null;
    EventHandler SelectionEvent = null;

    /// <summary>
    /// Reacts only to changes of this component's own field, re-reading its validation messages to
    /// toggle `invalid`.
    /// </summary>
    private void HandleFieldChanged(object sender, FieldChangedEventArgs e)
    {
        if (e.FieldIdentifier.Equals(fieldIdentifier) && fieldIdentifier != null)
        {
            if (CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any())
            {
                if (!CssClass.Contains("invalid"))
                {
                    CssClass += " invalid";
                }
            }
            else
            {
                if (CssClass.Contains("invalid"))
                {
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
    }

    /// <summary>
    /// Runs on every form-wide validation request and applies the same toggle for this field.
    /// </summary>
    private void HandleValidationRequest(object sender, ValidationRequestedEventArgs e)
    {
        if (fieldIdentifier != null)
        {
            if (CascadedEditContext.GetValidationMessages(fieldIdentifier.Value).Any())
            {
                if (!CssClass.Contains("invalid"))
                {
                    CssClass += " invalid";
                }
            }
            else
            {
                if (CssClass.Contains("invalid"))
                {
                    CssClass = CssClass.Replace("invalid", "");
                }
            }
        }
    }

    /// <summary>
    /// Toggles the tooltip. With no timer, it shows the tooltip and pins it for 4000 ms; with a
    /// timer running, it hides the tooltip and unpins it.
    /// </summary>
    private void HandleTooltipClick(MouseEventArgs e)
    {
        showTooltip = tooltipTimer == null;
        StateHasChanged();

        if (showTooltip)
        {
            if (!string.IsNullOrEmpty(InfoTooltip))
            {
                // Re-runs the positioning script without awaiting it.
                _ = JS.InvokeVoidAsync("eval", $"if(window.initTooltip_{id}) window.initTooltip_{id}();");
            }

            tooltipTimer?.Dispose();
            tooltipTimer = new Timer(HideTooltipAfterDelay);
            // A one-shot timer: it fires after 4000 ms, and the `Infinite` period stops any
            // repeat.
            tooltipTimer.Change(4000, Timeout.Infinite);
        }
        else
        {
            tooltipTimer?.Dispose();
            tooltipTimer = null;
        }
    }

    /// <summary>
    /// Hover shows the tooltip and repositions it, unless it is already shown.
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
    /// Mouse leave hides the tooltip only when no click has pinned it.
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
    /// Runs on a timer thread, so `InvokeAsync` moves the work onto the renderer's context. The
    /// state is the `Timer` itself, so a timer that a later click has replaced or cleared does
    /// nothing.
    /// </summary>
    private void HideTooltipAfterDelay(object state)
    {
        InvokeAsync(() =>
        {
            if (tooltipTimer != state) return;
            showTooltip = false;
            tooltipTimer = null;
            StateHasChanged();
        });
    }

    private void EndWait()
    {
        SelectionEvent?.Invoke(this, EventArgs.Empty);
    }

    public void DisableInputSelection()
    {
        disableInputSelection = true;
    }

    public void EnableInputSelection()
    {
        disableInputSelection = false;
    }

    /// <summary>
    /// Starts `OpenPopupPage` without awaiting it.
    /// </summary>
    public virtual void TriggerButtonClick()
    {
        OpenPopupPage();
    }

    /// <summary>
    /// Display text of SelectedObject: its TextFieldName property, else its [SelectBoxTextColumn].
    /// </summary>
    private string GetTextValue()
    {
        if (SelectedObject == null)
            return "";
        // A `TextFieldName` that names no property, or a null property value, gives an empty
        // string.
        return (string.IsNullOrEmpty(TextFieldName) ? SelectedObject.GetTextColumnValue() : typeof(TModel).GetProperty(TextFieldName)?.GetValue(SelectedObject)?.ToString()) ?? "";
    }

    /// <summary>
    /// The record whose code (input identity) or text matches the typed text.
    /// </summary>
    private TModel? GetValueByTextFields(string text)
    {
        if (string.IsNullOrEmpty(text))
            return null;
        // Tries `GetFromInput` first. If that returns null, it scans the full list for a record
        // whose input identity, as a string, or whose text column equals the typed text.
        return selectBoxManager.GetFromInput<TModel>(text)
            ?? selectBoxManager.GetList<TModel>()?.FirstOrDefault(l => l.GetInputIdentityColumnValue()?.ToString() == text || l.GetTextColumnValue() == text);
    }
}
