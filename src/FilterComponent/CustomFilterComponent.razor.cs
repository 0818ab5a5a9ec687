/*
 * Builds one collapsible filter section that keeps a shared filter list in sync with the user's
 * choice, either a list selection or a start/end date pair. On initialization it registers its
 * set, reset and open callbacks with the cascading filter context under its Name. It then restores
 * a saved entry or applies its defaults. Each change removes every context entry with this Name
 * and adds at most one new entry, so the context holds at most one entry per filter.
 * BuildRenderTree shows the header badge and either the child content, two date inputs or a
 * dropdown list box.
 */
using QUAVINEXModels.Models.Api;
using Client.Components;
using Client.Components.General;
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
using System.Reflection;

namespace Client.Components.FilterComponent;

/// <summary>
/// TModel is the item type shown in the list; with no ValueFieldName or TextFieldName the item
/// itself serves as value and text.
/// </summary>
public class CustomFilterComponent<TModel> : ComponentBase, IDisposable
{
    /// <summary>
    /// Shared across filter sections; every registration, lookup and removal below is keyed by
    /// Name, so two sections with the same Name would overwrite each other's entries.
    /// </summary>
    [CascadingParameter]
    public FilterContextModel FilterContext { get; set; }

    [Parameter]
    public EventCallback<IEnumerable<TModel>> OnSelectionChanged { get; set; }

    [Parameter]
    public string Caption { get; set; }

    [Parameter]
    public string Name { get; set; }

    /// <summary>
    /// Not read anywhere in this class; the list box is fed from Items.
    /// </summary>
    [Parameter]
    public Func<Task<IEnumerable<TModel>>> DataAsync { get; set; }


    /// <summary>
    /// Both field names are read by reflection through GetPropertyValue; a name with no matching
    /// public property yields null values.
    /// </summary>
    [Parameter]
    public string TextFieldName { get; set; }

    [Parameter]
    public string ValueFieldName { get; set; }

    /// <summary>
    /// If both DefaultValue and DefaultValues are set, DefaultValues is applied second and replaces
    /// the first, because ValuesChanged removes the earlier entry.
    /// </summary>
    [Parameter]
    public TModel DefaultValue { get; set; }

    [Parameter]
    public List<TModel> DefaultValues { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Parameter]
    public string HeaderText { get; set; }

    [Parameter]
    public bool UseHeaderText { get; set; }

    [Parameter]
    public bool IsDateRange { get; set; }

    [Parameter]
    public DateTime? StartDate { get; set; }

    [Parameter]
    public DateTime? EndDate { get; set; }

    /// <summary>
    /// Working copies of the date range; StartDate and EndDate stay as the defaults that
    /// ResetFilters goes back to.
    /// </summary>
    public DateTime? _StartDate { get; set; }
    public DateTime? _EndDate { get; set; }

    [Parameter]
    public List<TModel> Items { get; set; } = new List<TModel>();

    [Parameter]
    public bool MultipleSelect { get; set; } = true;

    /// <summary>
    /// Typed as object but read everywhere through a cast to List&lt;TModel&gt;.
    /// </summary>
    protected object SelectedItems { get; set; } = new List<TModel>();

    /// <summary>
    /// Random per instance so the header and body ids in the markup stay unique when several
    /// sections are on one page.
    /// </summary>
    protected string AccordionId = Guid.NewGuid().ToString();

    protected bool IsOpen { get; set; } = false;

    /// <summary>
    /// Compares counts only: with 5 Items and 5 selected it is true, and Clicked_SelectAll then
    /// clears instead of selecting.
    /// </summary>
    private bool IsSelectedAll
    {
        get
        {
            if (((List<TModel>)SelectedItems).Count == Items.Count)
            {
                return true;
            }
            return false;
        }
    }

    protected DxContextMenu ContextMenu { get; set; }

    private QuavinexDropdownBox<TModel> DropdownBox { get; set; }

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

    /// <summary>
    /// Must run before any filter call, because SetFilters and ResetFilters reach this instance
    /// only through the delegates registered here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // FilterContext can call SetFilters and ResetFilters by filter name through this entry.
        FilterContext.SetFilterEvents.Add(new()
        {
            FilterName = Name,
            Caption = Caption,
            FilterAction = SetFilters,
            ResetAction = ResetFilters
        });

        // Lets FilterContext open this section by Name; Dispose removes the entry again.
        FilterContext.RegisterOpenEvent.Add(new()
        {
            Item1 = Name,
            Item2 = OpenAccordion
        });

        // A saved entry with this Name takes precedence over the defaults, so a restored filter
        // state is not overwritten.
        var targetFilter = FilterContext.Filters
                .Where(f => f.FilterName == Name);

        if (targetFilter.Any())
        {
            var filter = targetFilter.First();
            if (!string.IsNullOrEmpty(filter.FilterValue1) || !string.IsNullOrEmpty(filter.FilterValue2))
            {
                // A missing second value becomes an empty string, which the date path turns into a
                // null end date.
                SetFilters(filter.FilterValue1, filter.FilterValue2 ?? "", 0);
            }
        }
        else
        {
            // With no saved entry, the initial state comes from the date defaults or the list
            // defaults; if none are given, no entry is added.
            if (IsDateRange)
            {
                DateRange_StartDateChanged(StartDate);
                DateRange_EndDateChanged(EndDate);
            }
            else
            {
                if (DefaultValue != null)
                {
                    await ValuesChanged(new List<TModel>() { DefaultValue }.AsEnumerable());
                }
                if (DefaultValues != null)
                {
                    await ValuesChanged(DefaultValues);
                }
            }
        }
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Removes only the first matching entry from each list, undoing the two registrations made in
    /// OnInitializedAsync.
    /// </summary>
    public void Dispose()
    {
        var setEvent = FilterContext.SetFilterEvents.FirstOrDefault(e => e.FilterName == Name);
        if (setEvent != null)
        {
            FilterContext.SetFilterEvents.Remove(setEvent);
        }

        var resetEvent = FilterContext.RegisterOpenEvent.FirstOrDefault(e => e.Item1 == Name);
        // The open entry is removed only when the matched entry's Item2 is set.
        if (resetEvent.Item2 != null)
        {
            FilterContext.RegisterOpenEvent.Remove(resetEvent);
        }
    }

    /// <summary>
    /// Central handler for every list change: the dropdown, select-all, inverse selection,
    /// SetFilters, ResetFilters and defaults all go through it.
    /// </summary>
    protected virtual async Task ValuesChanged(IEnumerable<TModel> values)
    {
        SelectedItems = values;

        // Clear this filter's old entry first, so an empty selection leaves no entry at all.
        FilterContext.Filters
            .Where(f => f.FilterName == Name).ToList().ForEach((l) =>
            {
                FilterContext.Filters.Remove(l);
            });

        // Projects each item to its key; null items and a null ValueFieldName keep the item
        // itself.
        var valueFieldsValue = values
.Select(l => ValueFieldName != null && l != null ? GetPropertyValue(l, ValueFieldName) : l);

        string filterValue = "";

        // String items are wrapped in single quotes, so "a" and "b" give 'a','b', while ints 3 and
        // 7 give 3,7; SetFilters compares against the same quoted form.
        if (typeof(TModel) == typeof(string))
        {
            filterValue = string.Join(",", valueFieldsValue.Select((l) => $"'{l}'"));
        }
        else
        {
            filterValue = string.Join(",", valueFieldsValue);
        }


        // The display text is built from TextFieldName the same way, giving the readable value
        // shown for the entry.
        var fieldTextValue = values?.Select(x => TextFieldName != null ? GetPropertyValue(x, TextFieldName) : x);
        var filterTextValue = fieldTextValue != null ? string.Join(",", fieldTextValue) : string.Empty;


        // An empty selection joins to "", so only a non-empty selection adds an entry, with
        // FilterType 1.
        if (filterValue.Count() > 0)
        {
            FilterContext.Filters.Add(new()
            {
                FilterName = Name,
                FilterValue1 = filterValue,
                FilterType = 1,
                FilterDisplayValue = filterTextValue,
                FilterDisplayName = Caption
            });
        }
        if (OnSelectionChanged.HasDelegate)
        {
            await OnSelectionChanged.InvokeAsync(values);
        }
        StateHasChanged();
    }


    /// <summary>
    /// With setToDefault false everything is cleared; otherwise the defaults from parameters are
    /// applied again, as in OnInitializedAsync.
    /// </summary>
    protected virtual async Task ResetFilters(bool setToDefault = true)
    {

        if (!setToDefault)
        {
            if (IsDateRange)
            {
                DateRange_StartDateChanged(null);
                DateRange_EndDateChanged(null);
            }
            else
            {
                await ValuesChanged(new List<TModel>());
            }
        }
        else
        {
            if (IsDateRange)
            {
                DateRange_StartDateChanged(StartDate);
                DateRange_EndDateChanged(EndDate);
            }
            else
            {
                if (DefaultValue != null)
                {
                    await ValuesChanged(new List<TModel>() { DefaultValue }.AsEnumerable());
                }
                if (DefaultValues != null)
                {
                    await ValuesChanged(DefaultValues);
                }

                // Without this branch a section with no defaults would keep its last selection
                // after a reset to defaults.
                if (DefaultValue == null && DefaultValues == null)
                {
                    await ValuesChanged(new List<TModel>());
                }
            }
        }
        StateHasChanged();

    }

    /// <summary>
    /// Rebuilds the selection from stored strings: dates are parsed with Convert.ToDateTime, list
    /// values are a comma-separated key list.
    /// </summary>
    protected virtual void SetFilters(string value1, string value2, int dateID)
    {
        if (IsDateRange)
        {
            DateRange_StartDateChanged(string.IsNullOrEmpty(value1) ? null : Convert.ToDateTime(value1));
            DateRange_EndDateChanged(string.IsNullOrEmpty(value2) ? null : Convert.ToDateTime(value2));
        }
        else
        {
            var target = new List<TModel>();
            // Each id is matched against Items by key string; an id with no match adds
            // default(TModel) to the target list.
            foreach (var id in value1.Split(','))
            {
                if (typeof(TModel) == typeof(string))
                {
                    // For string items without a ValueFieldName the item is quoted before
                    // comparing, mirroring the quoting in ValuesChanged.
                    target.Add(Items.Where((l) => ValueFieldName == null ? (l != null ? $"'{l}'" : "").ToString() == id : GetPropertyValue(l, ValueFieldName)?.ToString() == id).FirstOrDefault());
                }
                else
                {
                    target.Add(Items.Where((l) => ValueFieldName == null ? (l != null ? l.ToString() : "").ToString() == id : GetPropertyValue(l, ValueFieldName)?.ToString() == id).FirstOrDefault());
                }
            }
            ValuesChanged(target);
        }
    }
    /// <summary>
    /// Both date handlers write the entry from both working fields, so changing one date keeps the
    /// other in the entry.
    /// </summary>
    protected virtual void DateRange_StartDateChanged(DateTime? firstDate)
    {
        _StartDate = firstDate;

        StateHasChanged();
        FilterContext.Filters
            .Where(f => f.FilterName == Name)
            .ToList().ForEach((l) =>
            {
                FilterContext.Filters.Remove(l);
            });

        // The entry stays while at least one date is set, so an open-ended range keeps a null
        // FilterValue1 or FilterValue2.
        if (_StartDate != null || _EndDate != null)
        {
            FilterContext.Filters.Add(new()
            {
                FilterName = Name,
                FilterValue1 = _StartDate?.ToString("yyyy-MM-dd"),
                FilterValue2 = _EndDate?.ToString("yyyy-MM-dd"),
                FilterType = (int)Enums.Filter.FilterType.DateRange,
            });
        }
    }

    /// <summary>
    /// Same steps as the start handler, applied to the end date.
    /// </summary>
    protected virtual void DateRange_EndDateChanged(DateTime? endDate)
    {
        _EndDate = endDate;
        StateHasChanged();
        FilterContext.Filters
            .Where(f => f.FilterName == Name).ToList().ForEach((l) => { FilterContext.Filters.Remove(l); });
        if (_StartDate != null || _EndDate != null)
        {
            FilterContext.Filters.Add(new()
            {
                FilterName = Name,
                FilterValue1 = _StartDate?.ToString("yyyy-MM-dd"),
                FilterValue2 = _EndDate?.ToString("yyyy-MM-dd"),
                FilterType = (int)Enums.Filter.FilterType.DateRange,
            });
        }
    }

    /// <summary>
    /// Reflection lookup by public property name; a null object or a missing property returns null
    /// instead of throwing.
    /// </summary>
    public static object GetPropertyValue(object obj, string propertyName)
    {
        if (obj == null) return null;

        var type = obj.GetType();

        var property = type.GetProperty(propertyName);

        return property?.GetValue(obj, null);
    }

    /// <summary>
    /// Shift-click opens the context menu; a plain click toggles between all Items and none, based
    /// on IsSelectedAll.
    /// </summary>
    protected virtual async Task Clicked_SelectAll(MouseEventArgs e)
    {
        if (e.ShiftKey)
        {
            await ContextMenu?.ShowAsync(e);
        }
        else
        {
            if (IsSelectedAll)
            {
                await ValuesChanged(new List<TModel>());
            }
            else
            {
                await ValuesChanged(Items);
            }
        }
    }

    /// <summary>
    /// Inverts the selection by key: with item keys 1, 2, 3 and key 2 selected, the result holds
    /// the items with keys 1 and 3.
    /// </summary>
    protected virtual async Task ContextMenu_OppositeSelection()
    {
        var allItems = Items.Select(l => ValueFieldName != null ? GetPropertyValue(l, ValueFieldName) : l).ToList();
        var selectedItems = ((List<TModel>)SelectedItems).Select(l => ValueFieldName != null ? GetPropertyValue(l, ValueFieldName) : l).ToList();
        // Except compares keys with default equality and drops duplicate keys, so each key maps
        // back to the first item in Items that has it.
        var oppositeRow = allItems.Except(selectedItems).ToList();

        var tempItems = new List<TModel>();

        oppositeRow.ForEach(l =>
        {
            // Keys are compared as boxed objects through Equals, so matching depends on the key
            // type's own equality.
            var item = Items.FirstOrDefault(i => ValueFieldName != null ? GetPropertyValue(i, ValueFieldName).Equals(l) : i.Equals(l));
            if (item != null)
            {
                tempItems.Add(item);
            }
        });

        await ValuesChanged(tempItems);
    }

    private void ToggleAccordion()
    {
        IsOpen = !IsOpen;
    }

    /// <summary>
    /// Called through the RegisterOpenEvent entry; the section has to be shown before the dropdown
    /// inside it can open.
    /// </summary>
    public async Task OpenAccordion()
    {
        IsOpen = true;
        StateHasChanged();
        await Task.Delay(100); // Animasyonun başlaması için kısa bir gecikme
        // DropdownBox is captured only when the list branch renders, so date-range and
        // child-content sections skip this call.
        DropdownBox?.dropdown?.ShowDropDown();
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match elements between
    /// renders; conditional branches use their own numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "accordion-item");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "accordion-header");
        builder.AddAttribute(4, "id", "accordion_header_" + AccordionId);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "accordion-button fs-4 fw-semibold " + (IsOpen ? "" : "collapsed"));
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAccordion));

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "d-flex justify-content-between align-items-center w-100");

        builder.OpenComponent<TooltipLabel>(11);
        builder.AddComponentParameter(12, "Label", Caption);
        builder.AddComponentParameter(13, "LabelCssClass", "m-0 p-0 w-100");
        builder.AddComponentParameter(14, "TooltipEnabled", true);
        builder.AddComponentParameter(15, "TooltipText", Caption);
        builder.CloseComponent();

        // Badge precedence: HeaderText when UseHeaderText is on, else the selected item text for
        // lists, else the range only when both dates are set.
        if (UseHeaderText)
        {
            if (HeaderText != null)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "badge badge-primary me-2");
                // Texts longer than 25 characters are cut: a 30-character text shows its first 25
                // characters followed by "...".
                builder.AddContent(18, HeaderText.Length > 25 ? HeaderText.Substring(0, 25) + "..." : HeaderText);
                builder.CloseElement();
            }
        }
        else if (!IsDateRange)
        {
            if (((List<TModel>)SelectedItems).Count > 0)
            {
                var selectedText = string.Join(", ", ((List<TModel>)SelectedItems).Select(f => TextFieldName != null ? GetPropertyValue(f, TextFieldName) : f));
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "badge badge-primary me-2");
                builder.AddContent(21, selectedText.Length > 25 ? selectedText.Substring(0, 25) + "..." : selectedText);
                builder.CloseElement();
            }
        }
        else if (_StartDate != null && _EndDate != null)
        {
            var dateText = _StartDate?.ToString("yyyy-MM-dd") + " - " + _EndDate?.ToString("yyyy-MM-dd");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "badge badge-primary me-2");
            builder.AddContent(24, dateText);
            builder.CloseElement();
        }

        // These three closes end the flex row, the button and the header div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "id", "accordion_body_" + AccordionId);
        builder.AddAttribute(28, "class", "accordion-collapse collapse " + (IsOpen ? "show" : ""));
        builder.AddAttribute(29, "aria-labelledby", "accordion_header_" + AccordionId);

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "accordion-body");

        // Body precedence: custom ChildContent replaces the built-in editors, then the two date
        // inputs, then the dropdown list.
        if (ChildContent != null)
        {
            builder.AddContent(32, ChildContent);
        }
        else if (IsDateRange)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex");

            builder.OpenComponent<QUAVINEXInput<DateTime?>>(35);
            builder.AddComponentParameter(36, "Type", InputGroupType.Date);
            builder.AddComponentParameter(37, "DivCssClass", "align-items-center d-flex p-2 col-6");
            builder.AddComponentParameter(38, "LabelCssClass", "d-none");
            builder.AddComponentParameter(39, "Value", _StartDate);
            builder.AddComponentParameter(40, "CssClass", "form-control p-2 d-flex");
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, e => DateRange_StartDateChanged(e)));
            builder.CloseComponent();

            builder.OpenComponent<QUAVINEXInput<DateTime?>>(43);
            builder.AddComponentParameter(44, "Type", InputGroupType.Date);
            builder.AddComponentParameter(45, "DivCssClass", "align-items-center d-flex p-2 col-6");
            builder.AddComponentParameter(46, "LabelCssClass", "d-none");
            builder.AddComponentParameter(47, "Value", _EndDate);
            builder.AddComponentParameter(48, "CssClass", "form-control p-2 d-flex");
            builder.AddComponentParameter(49, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, e => DateRange_EndDateChanged(e)));
            builder.CloseComponent();

            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<QuavinexDropdownBox<TModel>>(50);
            builder.AddComponentParameter(51, "TextFieldName", TextFieldName);
            builder.AddComponentParameter(52, "ValueFieldName", ValueFieldName);
            builder.AddComponentParameter(53, "ListBoxData", Items);
            builder.AddComponentParameter(54, "SelectedValues", SelectedItems);
            // Above 50 items the list box switches to virtual rendering, so only the visible rows
            // are built.
            builder.AddComponentParameter(55, "ListboxRenderMode", Items.Count > 50 ? ListRenderMode.Virtual : ListRenderMode.Entire);
            builder.AddComponentParameter(56, "ListboxValuesChangedE", EventCallback.Factory.Create<IEnumerable<TModel>>(this, ValuesChanged));
            builder.AddComponentParameter(57, "SelectionMode", MultipleSelect ? ListBoxSelectionMode.Multiple : ListBoxSelectionMode.Single);
            // In single-select mode the dropdown closes after a pick; multi-select stays open for
            // more picks.
            builder.AddComponentParameter(58, "CloseOnSelected", !MultipleSelect);
            builder.AddComponentParameter(59, "DropdownBoxCssClass", "me-2 form-control p-2 d-flex w-100");
            builder.AddComponentParameter(60, "Buttons", (RenderFragment)(buttonsBuilder =>
            {
                // The select-all button appears only in multi-select mode, where selecting
                // everything makes sense.
                if (MultipleSelect)
                {
                    buttonsBuilder.OpenComponent<DxEditorButton>(61);
                    buttonsBuilder.AddComponentParameter(62, "Tooltip", "Tümü Seç/Kaldır");
                    buttonsBuilder.AddComponentParameter(63, "IconCssClass", "fas fa-check-double fs-1");
                    buttonsBuilder.AddComponentParameter(64, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Clicked_SelectAll));
                    buttonsBuilder.CloseComponent();
                }
            }));
            // Keeps a reference so OpenAccordion can open the dropdown from code.
            builder.AddComponentReferenceCapture(65, value => DropdownBox = (QuavinexDropdownBox<TModel>)value);
            builder.CloseComponent();
        }

        // Close the body, the collapse div and the outer accordion item.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Rendered outside the accordion body so the reference exists for shift-click whatever the
        // body shows; its single item runs ContextMenu_OppositeSelection.
        builder.OpenComponent<DxContextMenu>(67);
        builder.AddComponentParameter(68, "Items", (RenderFragment)(itemsBuilder =>
        {
            itemsBuilder.OpenComponent<DxContextMenuItem>(69);
            itemsBuilder.AddComponentParameter(70, "Text", "Seçilenlerin Tersini Seç");
            itemsBuilder.AddComponentParameter(71, "Click", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, ContextMenu_OppositeSelection));
            itemsBuilder.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(72, value => ContextMenu = (DxContextMenu)value);
        builder.CloseComponent();
    }
}
