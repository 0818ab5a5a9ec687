/*
 * Renders one collapsible range filter with a start and an end value and keeps the shared
 * FilterContext in step with them. On initialization it registers set and reset callbacks and an
 * open callback with the context under Name. It then seeds both values from an existing entry for
 * Name or, failing that, from the StartValue and EndValue parameters. Every value change goes
 * through String_StartValueChanged or String_EndValueChanged, which replace this filter's entry in
 * FilterContext.Filters with the current pair. Dispose takes the registrations back out of the
 * context.
 */
using QUAVINEXModels.Models.Api;
using Client.Components.General;
using Client.Components.InputGroups;
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Components.FilterComponent
{
	public class CustomRangeFilterComponent<TModel> : ComponentBase, IDisposable
	{
		[CascadingParameter] public FilterContextModel FilterContext { get; set; }
		[Parameter] public string Caption { get; set; }
		[Parameter] public string Name { get; set; }
		[Parameter] public string StartValue { get; set; }
		[Parameter] public string EndValue { get; set; }
		[Parameter] public InputGroupType InputType { get; set; } = InputGroupType.AllowAll;
		/// <summary>
		/// _StartValue and _EndValue hold the current values shown in the inputs and the badge; the
		/// StartValue and EndValue parameters serve only as defaults at startup and on reset.
		/// </summary>
		public string _StartValue { get; set; }
		public string _EndValue { get; set; }
		[Inject] IStringLocalizer<Resource> Localizer { get; set; }
		[Inject] PermissionManager permissionManager { get; set; }
		[Inject] NavigationManager Navigation { get; set; }
		[Inject] ShortcutManager ShortcutManager { get; set; }
		[Inject] Client.Services.LoadingManager LoadingManager { get; set; }

		// Accordion state management
		protected bool IsOpen { get; set; } = false;

		// Unique ID for this accordion instance
		protected string AccordionId = Guid.NewGuid().ToString();

		protected override Task OnInitializedAsync()
		{
			// These callbacks let code holding the context push a pair into this filter through
			// SetFilters, or clear it through ResetFilters, by Name.
			FilterContext.SetFilterEvents?.Add(new FilterEvent
			{
				FilterName = Name,
				Caption = Caption,
				FilterAction = SetFilters,
				ResetAction = ResetFilters
			});

			// Stored as a (name, callback) tuple; Dispose finds it again by the same Name.
			FilterContext.RegisterOpenEvent.Add((Name, OpenAccordion));

			// The query is lazy, but First reads the entry object before the change methods remove
			// it from the list. That object keeps its values after removal because the change
			// methods add a new Filtre rather than editing the old one.
			var filter = FilterContext.Filters.Where(f => f.FilterName == Name);
			if (filter.Any())
			{
				var firstFilter = filter.First();
				// Order matters: with a stored pair ("5", "10"), the start call first writes ("5",
				// null) because _EndValue is still null, then the end call writes ("5", "10").
				String_StartValueChanged(firstFilter.FilterValue1);
				String_EndValueChanged(firstFilter.FilterValue2);
			}
			else
			{
				String_StartValueChanged(StartValue);
				String_EndValueChanged(EndValue);
			}

			return base.OnInitializedAsync();
		}

		/// <summary>
		/// With setToDefault false both values become null; with true they return to the StartValue
		/// and EndValue parameters. Either way the change methods rewrite the context entry.
		/// </summary>
		protected virtual async Task ResetFilters(bool setToDefault = true)
		{
			if (!setToDefault)
			{
				String_StartValueChanged(null);
				String_EndValueChanged(null);
			}
			else
			{
				String_StartValueChanged(StartValue);
				String_EndValueChanged(EndValue);
			}

			StateHasChanged();
		}

		public void Dispose()
		{
			// Only the first event whose FilterName matches this Name is removed.
			var existing = FilterContext.SetFilterEvents.FirstOrDefault(e => e.FilterName == Name);
			if (existing != null)
			{
				FilterContext.SetFilterEvents.Remove(existing);
			}

			// FirstOrDefault over a list of tuples yields a default tuple (null, null) when
			// nothing matches, so a null Item2 means no registration was found.
			var open = FilterContext.RegisterOpenEvent.FirstOrDefault(e => e.Item1 == Name);
			if (open.Item2 != null)
			{
				FilterContext.RegisterOpenEvent.Remove(open);
			}
		}

		/// <summary>
		/// Entry point for FilterAction: it applies an externally supplied pair, start first and
		/// then end, so the final entry holds both values.
		/// </summary>
		protected virtual void SetFilters(string value1, string value2, int dateID)
		{
			String_StartValueChanged(value1);
			String_EndValueChanged(value2);
		}


		/// <summary>
		/// Stores the new start value, then replaces every context entry with this Name by one
		/// entry holding the current pair, so afterwards the list has a single entry for the name.
		/// The entry is added even when both values are null.
		/// </summary>
		protected virtual void String_StartValueChanged(string firstValue)
		{
			_StartValue = firstValue;

			// ToList copies the matches first, because removing from Filters while enumerating
			// Filters itself would throw.
			FilterContext.Filters.Where(f => f.FilterName == Name).ToList().ForEach(l => FilterContext.Filters.Remove(l));

			FilterContext.Filters.Add(new Filtre
			{
				FilterName = Name,
				FilterValue1 = _StartValue,
				FilterValue2 = _EndValue,
				FilterType = 3
			});

			StateHasChanged();
		}
		/// <summary>
		/// Mirrors String_StartValueChanged for the end value; the entry is rebuilt from both
		/// fields, so it also carries the latest start value.
		/// </summary>
		protected virtual void String_EndValueChanged(string endValue)
		{
			_EndValue = endValue;

			FilterContext.Filters.Where(f => f.FilterName == Name).ToList().ForEach(l => FilterContext.Filters.Remove(l));

			FilterContext.Filters.Add(new Filtre
			{
				FilterName = Name,
				FilterValue1 = _StartValue,
				FilterValue2 = _EndValue,
				FilterType = 3
			});

			StateHasChanged();
		}

		/// <summary>
		/// Runs through an EventCallback, which re-renders the component after the handler, so no
		/// explicit StateHasChanged is needed here.
		/// </summary>
		private void ToggleAccordion()
		{
			IsOpen = !IsOpen;
		}

		/// <summary>
		/// Registered with the context so other code can expand this filter by Name. It calls
		/// StateHasChanged itself because it does not run as one of this component's UI events.
		/// </summary>
		public async Task OpenAccordion()
		{
			IsOpen = true;
			StateHasChanged();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Sequence numbers are fixed per source position, as Blazor's render-tree diffing
			// expects; they must stay constants, not values computed at runtime.
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "accordion-item");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "accordion-header");
			builder.AddAttribute(4, "id", "accordion_header_" + AccordionId);
			builder.OpenElement(5, "div");
			// Open state is driven from C#: IsOpen drops the collapsed class on the header here
			// and adds show to the body below.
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
			// The badge summarises the active range: ("5", "10") shows "5 - 10", ("5", null) shows
			// "5", and (null, "10") shows " - 10" because a null string concatenates as empty.
			if (_StartValue != null || _EndValue != null)
			{
				builder.OpenElement(16, "span");
				builder.AddAttribute(17, "class", "badge badge-primary me-2");
				builder.AddContent(18, _StartValue + (_EndValue != null ? " - " + _EndValue : ""));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "id", "accordion_body_" + AccordionId);
			builder.AddAttribute(22, "class", "accordion-collapse collapse " + (IsOpen ? "show" : ""));
			builder.AddAttribute(23, "aria-labelledby", "accordion_header_" + AccordionId);
			builder.OpenElement(24, "div");
			builder.AddAttribute(25, "class", "accordion-body");
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "d-flex");
			if (InputType == InputGroupType.Double || InputType == InputGroupType.Double || InputType == InputGroupType.Int)
			{
				// Int inputs step by 1; every other type that takes this branch steps by 0.01.
				var step = InputType == InputGroupType.Int ? "1" : "0.01";

				builder.OpenElement(28, "div");
				builder.AddAttribute(29, "class", "align-items-center d-flex p-2 col-6");
				builder.OpenElement(30, "input");
				builder.AddAttribute(31, "type", "number");
				builder.AddAttribute(32, "step", step);
				builder.AddAttribute(33, "class", "form-control p-2 d-flex");
				builder.AddAttribute(34, "value", _StartValue);
				// oninput fires on every keystroke, so the context entry follows the typed text
				// live; a missing value is passed as null.
				builder.AddAttribute(35, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => String_StartValueChanged(e.Value?.ToString())));
				builder.AddAttribute(36, "placeholder", "Min");
				builder.CloseElement();
				builder.CloseElement();

				builder.OpenElement(37, "div");
				builder.AddAttribute(38, "class", "align-items-center d-flex p-2 col-6");
				builder.OpenElement(39, "input");
				builder.AddAttribute(40, "type", "number");
				builder.AddAttribute(41, "step", step);
				builder.AddAttribute(42, "class", "form-control p-2 d-flex");
				builder.AddAttribute(43, "value", _EndValue);
				builder.AddAttribute(44, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => String_EndValueChanged(e.Value?.ToString())));
				builder.AddAttribute(45, "placeholder", "Max");
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				// Other input types get a generic string input component whose ValueChanged is
				// wired to the same change methods as the number inputs.
				builder.OpenComponent<QUAVINEXInput<string>>(46);
				builder.AddComponentParameter(47, "Type", InputType);
				builder.AddComponentParameter(48, "DivCssClass", "align-items-center d-flex p-2 col-6");
				builder.AddComponentParameter(49, "LabelCssClass", "d-none");
				builder.AddComponentParameter(50, "Value", _StartValue);
				builder.AddComponentParameter(51, "CssClass", "form-control p-2 d-flex");
				builder.AddComponentParameter(52, "ValueChanged", EventCallback.Factory.Create<string>(this, e => String_StartValueChanged(e)));
				builder.CloseComponent();

				builder.OpenComponent<QUAVINEXInput<string>>(53);
				builder.AddComponentParameter(54, "Type", InputType);
				builder.AddComponentParameter(55, "DivCssClass", "align-items-center d-flex p-2 col-6");
				builder.AddComponentParameter(56, "LabelCssClass", "d-none");
				builder.AddComponentParameter(57, "Value", _EndValue);
				builder.AddComponentParameter(58, "CssClass", "form-control p-2 d-flex");
				builder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, e => String_EndValueChanged(e)));
				builder.CloseComponent();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}
	}
}
