/*
 * Implements a collapsible date filter as a hand-built render tree: a clickable header with a
 * caption and an optional date badge, and a body with a preset combo box plus two date inputs for
 * a custom range. Every selection flows through selectedDateChanged into the two
 * DateRange_*Changed handlers. Those handlers rewrite this component's single entry in the shared
 * FilterContext.Filters list. On init the component applies DefaultDate and registers reset, set
 * and open callbacks under its Name. Dispose removes those callbacks again. The field id drives
 * both rendering and the filter type: -1 means custom range, 0 means cleared, and any other value
 * is a preset key.
 */
using QUAVINEXModels.Models.Api;
using Client.Utilities;
using Client.Components.General;
using Client.Components.Models;
using Client.Models;
using Client.Components;
using Client.Components.InputGroups;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.Web.Infrastructure;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using System.Text.Json;
using Client.Services;
using Microsoft.Extensions.Localization;
using Client.Components.Resources;
using System.Threading.Tasks;
using System.Linq.Expressions;

namespace Client.Components.FilterComponent
{
    /// <summary>
    /// Holds the selected preset key and dates in fields rather than bound parameters, so the
    /// shared filter list is rebuilt imperatively on every change.
    /// </summary>
    public class DateFilterComponent : ComponentBase, IDisposable
    {
        [CascadingParameter]
        public FilterContextModel FilterContext { get; set; }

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

        [Parameter]
        public string Caption { get; set; }

        [Parameter]
        public string Name { get; set; }

        public DateTime? _StartDate { get; set; }
        public DateTime? _EndDate { get; set; }

        /// <summary>
        /// Each item pairs a key with a label and its start and end dates; Item1 is what the combo
        /// box shows through TextFieldName "Value.Item1".
        /// </summary>
        [Parameter]
        public KeyValuePair<int, Tuple<string, DateTime, DateTime>> DefaultDate { get; set; } = Constants.GetDefaultSelectedDate();

        protected ComboBoxInput<KeyValuePair<int, Tuple<string, DateTime, DateTime>>, KeyValuePair<int, Tuple<string, DateTime, DateTime>>> ComboBox { get; set; }

        protected string guid { get; set; } = ComponentExtensions.GenerateGuid();
        /// <summary>
        /// Starts at the default preset's key and changes only through selectedDateChanged,
        /// ResetFilters or SetFilters; -1 shows the custom date inputs.
        /// </summary>
        protected int id { get; set; } = Constants.GetDefaultSelectedDate().Key;
        /// <summary>
        /// Gives the header and body ids unique per instance, so several filters on one screen do
        /// not share aria-labelledby targets.
        /// </summary>
        protected string AccordionId = Guid.NewGuid().ToString();
        protected bool IsOpen { get; set; } = false;

        /// <summary>
        /// Sequence numbers are constants so Blazor can diff renders; branches guarded by if use
        /// their own numbers, which keeps the badge and the date inputs from shifting their
        /// siblings.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "accordion-item");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "accordion-header");
            builder.AddAttribute(4, "id", "accordion_header_" + AccordionId);
            builder.OpenElement(5, "div");
            // Bootstrap's collapsed class on the button and show on the body are derived from
            // IsOpen alone, so opening and closing is done by re-rendering, not by script.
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
            // The badge needs both dates; after ResetFilters(false), or while only a custom start
            // date is entered, no badge is shown.
            if (_StartDate != null && _EndDate != null)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "badge badge-primary me-2");
                builder.AddContent(18, _StartDate?.ToString("dd.MM.yyyy") + " - " + _EndDate?.ToString("dd.MM.yyyy"));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n    ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "id", "accordion_body_" + AccordionId);
            builder.AddAttribute(22, "class", "accordion-collapse collapse " + (IsOpen ? "show" : ""));
            builder.AddAttribute(23, "aria-labelledby", "accordion_header_" + AccordionId);
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "accordion-body");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-flex flex-column");

            builder.OpenComponent<ComboBoxInput<KeyValuePair<int, Tuple<string, DateTime, DateTime>>, KeyValuePair<int, Tuple<string, DateTime, DateTime>>>>(28);
            builder.AddComponentParameter(29, "LabelCssClass", "d-none");
            builder.AddComponentParameter(30, "DivCssClass", "align-items-center d-flex p-2 w-100");
            builder.AddComponentParameter(31, "Id", guid);
            builder.AddComponentParameter(32, "TextFieldName", "Value.Item1");
            builder.AddComponentParameter(33, "Data", Constants.GetDateSelectionDates());
            // When id is 0 the combo box falls back to the default preset for its bound value,
            // even though no filter is active.
            builder.AddComponentParameter(34, "Value", id != 0
                ? Constants.GetDateSelectionDates().Where(l => l.Key == id).FirstOrDefault()
                : Constants.GetDefaultSelectedDate());
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<KeyValuePair<int, Tuple<string, DateTime, DateTime>>>(this, selectedDateChanged));
            builder.AddAttribute(36, "EditBoxDisplayTemplate",
                (RenderFragment<ComboBoxEditBoxDisplayTemplateContext<KeyValuePair<int, Tuple<string, DateTime, DateTime>>, KeyValuePair<int, Tuple<string, DateTime, DateTime>>>>)(context => templateBuilder =>
                {
                    // For presets the edit box shows the preset label; for a custom range (-1) or
                    // a cleared filter (0) it shows the dates, and with both dates null only " - "
                    // remains.
                    if (id != -1 && id != 0)
                    {
                        var selected = Constants.GetDateSelectionDates().Where(l => l.Key == id).FirstOrDefault();
                        templateBuilder.AddContent(37, selected.Value.Item1);
                        return;
                    }
                    templateBuilder.AddContent(38, _StartDate?.ToString("dd.MM.yyyy") + " - " + _EndDate?.ToString("dd.MM.yyyy"));
                }));
            // Keeps a reference to the combo box so OpenAccordion can open its drop-down; it stays
            // null until the first render.
            builder.AddComponentReferenceCapture(39, value =>
            {
                ComboBox = (ComboBoxInput<KeyValuePair<int, Tuple<string, DateTime, DateTime>>, KeyValuePair<int, Tuple<string, DateTime, DateTime>>>)value;
            });
            builder.CloseComponent();

            // The two date inputs appear only in custom mode, and each change goes straight to its
            // handler.
            if (id == -1)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "d-flex justify-content-around");
                builder.OpenComponent<QUAVINEXInput<DateTime?>>(42);
                builder.AddComponentParameter(43, "Type", InputGroupType.Date);
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, DateRange_StartDateChanged));
                builder.AddComponentParameter(45, "Value", _StartDate);
                builder.AddComponentParameter(46, "Label", "");
                builder.CloseComponent();
                builder.AddMarkupContent(47, "\r\n                        ");
                builder.OpenComponent<QUAVINEXInput<DateTime?>>(48);
                builder.AddComponentParameter(49, "Type", InputGroupType.Date);
                builder.AddComponentParameter(50, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, DateRange_EndDateChanged));
                builder.AddComponentParameter(51, "Value", _EndDate);
                builder.AddComponentParameter(52, "Label", "");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// ResetFilters(true) runs before registration, so the default preset's filter entry is
        /// already in the shared list when the screen first reads it.
        /// </summary>
        protected override Task OnInitializedAsync()
        {
            ResetFilters(true);
            FilterContext.SetFilterEvents.Add(new FilterEvent
            {
                FilterName = Name,
                Caption = Caption,
                FilterAction = SetFilters,
                ResetAction = ResetFilters
            });
            FilterContext.RegisterOpenEvent.Add((Name, OpenAccordion));
            return base.OnInitializedAsync();
        }

        /// <summary>
        /// Removes only the first callback entry registered under this Name, so duplicate Names
        /// across filters would leave entries behind.
        /// </summary>
        public void Dispose()
        {
            var existingEvent = FilterContext.SetFilterEvents.FirstOrDefault(e => e.FilterName == Name);

            if (existingEvent != null)
            {
                FilterContext.SetFilterEvents.Remove(existingEvent);
            }
            var existingOpenEvent = FilterContext.RegisterOpenEvent.FirstOrDefault(e => e.Item1 == Name);

            // FirstOrDefault on a list of tuples returns a default tuple when nothing matches, so
            // a null Item2 means no open callback was found.
            if (existingOpenEvent.Item2 != null)
            {
                FilterContext.RegisterOpenEvent.Remove(existingOpenEvent);
            }
        }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
        }

        /// <summary>
        /// Sets both dates before calling the handlers, so the start handler already writes an
        /// entry with both dates. The end handler then replaces that entry; if the end date is
        /// null, it leaves no entry.
        /// </summary>
        private void selectedDateChanged(KeyValuePair<int, Tuple<string, DateTime, DateTime>> selectedValue)
        {

            id = selectedValue.Key;
            _StartDate = selectedValue.Value.Item2;
            _EndDate = selectedValue.Value.Item3;
            DateRange_StartDateChanged(_StartDate);
            DateRange_EndDateChanged(_EndDate);

        }

        /// <summary>
        /// With setToDefault false the filter is cleared: id 0, no dates, and the handlers remove
        /// this Name's entry without adding one. Otherwise the DefaultDate preset is applied as if
        /// the user had picked it.
        /// </summary>
        protected virtual async Task ResetFilters(bool setToDefault = true)
        {
            if (!setToDefault)
            {
                id = 0;
                _StartDate = null;
                _EndDate = null;
                DateRange_StartDateChanged(null);
                DateRange_EndDateChanged(null);
            }
            else
            {
                selectedDateChanged(DefaultDate);
            }
            StateHasChanged();
        }
        
        /// <summary>
        /// Restores a saved filter. id is set first so the handlers pick the matching filter type;
        /// each value is parsed by Convert.ToDateTime, which uses the current culture and throws on
        /// text it cannot read.
        /// </summary>
        protected virtual void SetFilters(string value1, string value2, int dateID)
        {
            id = dateID;
            DateRange_StartDateChanged(Convert.ToDateTime(value1));
            DateRange_EndDateChanged(Convert.ToDateTime(value2));
        }


        /// <summary>
        /// Calls StateHasChanged itself because it is also called from code paths that are not UI
        /// events.
        /// </summary>
        protected virtual void DateRange_StartDateChanged(DateTime? firstDate)
        {
            _StartDate = firstDate;
            StateHasChanged();
            // Removing every entry with this Name before adding keeps at most one entry per filter
            // in the shared list.
            FilterContext.Filters.Where(f => f.FilterName == Name).ToList().ForEach(l => { FilterContext.Filters.Remove(l); });
            // A custom range stores both dates as yyyy-MM-dd with type DateRange; any other id
            // stores only the key, for example "3", with type DateRange_ID. In custom mode a start
            // date picked before the end date is stored with FilterValue2 null.
            if (firstDate != null)
            if (id == -1)

                    FilterContext.Filters.Add( new Filtre { FilterName = Name, FilterValue1 = _StartDate?.ToString("yyyy-MM-dd"),FilterValue2 = _EndDate?.ToString("yyyy-MM-dd"), FilterType = (int)Enums.Filter.FilterType.DateRange, FilterDisplayName = Caption });
                else
                    FilterContext.Filters.Add(new Filtre { FilterName = Name, FilterValue1 = id.ToString(), FilterType = (int)Enums.Filter.FilterType.DateRange_ID, FilterDisplayName = Caption });
        }
        /// <summary>
        /// Mirrors the start handler but tests _EndDate, so a null end date removes this Name's
        /// entry without adding one.
        /// </summary>
        protected virtual void DateRange_EndDateChanged(DateTime? endDate)
        {
            _EndDate = endDate;
            StateHasChanged();
            FilterContext.Filters.Where(f => f.FilterName == Name).ToList().ForEach(l => { FilterContext.Filters.Remove(l); });
            if (_EndDate != null)
                if (id == -1)
                    FilterContext.Filters.Add(new Filtre { FilterName = Name, FilterValue1 = _StartDate?.ToString("yyyy-MM-dd"), FilterValue2 = _EndDate?.ToString("yyyy-MM-dd"), FilterType = (int)Enums.Filter.FilterType.DateRange, FilterDisplayName = Caption });
                else
                    FilterContext.Filters.Add(new Filtre { FilterName = Name, FilterValue1 = id.ToString(), FilterType = (int)Enums.Filter.FilterType.DateRange_ID, FilterDisplayName = Caption });

        }

        /// <summary>
        /// Looks up a public instance property by name through reflection; returns null for a null
        /// object or a missing property.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            if (obj == null) return null;
            return obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);
        }

        /// <summary>
        /// No StateHasChanged is needed here because the click callback was created with this
        /// component as receiver, and Blazor re-renders it after the handler.
        /// </summary>
        private void ToggleAccordion()
        {
            IsOpen = !IsOpen;
        }

        /// <summary>
        /// Called by the screen through RegisterOpenEvent. The delay yields so the render queued by
        /// StateHasChanged can expand the body before the drop-down is opened; without it the
        /// drop-down may try to open while still collapsed.
        /// </summary>
        public async Task OpenAccordion()
        {
            IsOpen = true;
            StateHasChanged();
            await Task.Delay(100);
            ComboBox?.ShowDropDown();
        }

    }
}
