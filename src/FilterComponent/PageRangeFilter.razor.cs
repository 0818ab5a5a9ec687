/*
 * Renders a collapsible range filter whose start and end values are picked through two page select
 * boxes, and mirrors them into the shared FilterContext as one entry per Name. Values arrive as
 * typed text or as a selected TModel record, whose TextFieldName value supplies the string; both
 * routes end in String_StartValueChanged or String_EndValueChanged. Unlike
 * CustomRangeFilterComponent, it turns empty strings into null and drops the entry when both ends
 * are null. It also tolerates a null Filters list and leaves expanding to Bootstrap's collapse
 * attributes instead of C# state. BuildRenderTree is overridden, so this class supplies the markup
 * rather than DxTextBox.
 */
using QUAVINEXModels.Interfaces;
using QUAVINEXModels.Models.Api;
using Client.Components.General;
using Client.Components.InputGroups;
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;

namespace Client.Components.FilterComponent
{
	public class PageRangeFilterComponent<TModel, TPage> :DxTextBox, IDisposable where TModel : class, IBYMApiModel where TPage : ComponentBase, ITabLayoutPage
	{
		[CascadingParameter] public FilterContextModel FilterContext { get; set; }
		[Parameter] public string Caption { get; set; }
		[Parameter] public string Name { get; set; }
		[Parameter] public string StartValue { get; set; }
		[Parameter] public string EndValue { get; set; }
		[Parameter] public string TextFieldName { get; set; }
		/// <summary>
		/// PageFunctions, CurrentPage and PageParameters are passed unchanged to both select boxes.
		/// </summary>
		[Parameter] public List<Func<object, Task>> PageFunctions { get; set; } = new List<Func<object, Task>>();
		[Parameter] public ITabLayoutPage CurrentPage { get; set; }
		[Parameter] public (string, object)[] PageParameters { get; set; }
		[Inject] private TabLayoutManager TabPageManager { get; set; }
		[Inject] private SelectBoxManager selectBoxManager { get; set; }
		/// <summary>
		/// These hold the current values; the StartValue and EndValue parameters serve only as
		/// defaults at startup and on reset.
		/// </summary>
		public string _StartValue { get; set; }
		public string _EndValue { get; set; }
		[Inject] IStringLocalizer<Resource> Localizer { get; set; }
		[Inject] PermissionManager permissionManager { get; set; }
		[Inject] NavigationManager Navigation { get; set; }
		[Inject] ShortcutManager ShortcutManager { get; set; }
		[Inject] Client.Services.LoadingManager LoadingManager { get; set; }

		// Unique ID for this accordion instance
		protected string AccordionId = Guid.NewGuid().ToString();

		protected override Task OnInitializedAsync()
		{
			// Only set and reset callbacks are registered; this component adds nothing to
			// RegisterOpenEvent.
			FilterContext.SetFilterEvents?.Add(new FilterEvent
			{
				FilterName = Name,
				Caption = Caption,
				FilterAction = SetFilters,
				ResetAction = ResetFilters
			});

			// When Filters is null, filter is null too, and the parameter defaults are used
			// instead.
			var filter = FilterContext.Filters?.Where(f => f.FilterName == Name);
			if (filter != null && filter.Any())
			{
				// The start call runs before the end call, so the entry passes through (start,
				// null) before ending as the full stored pair.
				var firstFilter = filter.First();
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
		/// With setToDefault false both ends are cleared, which removes the context entry; with
		/// true they return to the StartValue and EndValue parameters.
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

		/// <summary>
		/// Only the set and reset registration needs removing, because no open callback was added.
		/// </summary>
		public void Dispose()
		{
			var existing = FilterContext.SetFilterEvents?.FirstOrDefault(e => e.FilterName == Name);
			if (existing != null)
			{
				FilterContext.SetFilterEvents?.Remove(existing);
			}
		}

		protected virtual void SetFilters(string value1, string value2, int dateID)
		{
			String_StartValueChanged(value1);
			String_EndValueChanged(value2);
		}


		/// <summary>
		/// The previous start value is kept when no record arrives, when TextFieldName is empty, or
		/// when the record's value for that field is empty.
		/// </summary>
		protected virtual void StartValueSelected(TModel model)
		{
			if (model == null) return;

			if (string.IsNullOrEmpty(TextFieldName)) return;

			// A helper is built for each selection from this model and field name; the string that
			// GetValue returns is written into the filter.
			DynamicPropertyHelper<TModel> dynamicPropertyHelper = new DynamicPropertyHelper<TModel>(model, TextFieldName);

			var str = dynamicPropertyHelper.GetValue();

			if (string.IsNullOrEmpty(str)) return;


			String_StartValueChanged(str);
		}
		protected virtual void EndValueSelected(TModel model)
		{
			if (model == null) return;

			if (string.IsNullOrEmpty(TextFieldName)) return;

			DynamicPropertyHelper<TModel> dynamicPropertyHelper = new DynamicPropertyHelper<TModel>(model, TextFieldName);

			var str = dynamicPropertyHelper.GetValue();

			if (string.IsNullOrEmpty(str)) return;


			String_EndValueChanged(str);
		}

		/// <summary>
		/// Empty text becomes null, so clearing a box counts as no value.
		/// </summary>
		protected virtual void String_StartValueChanged(string firstValue)
		{
			if (string.IsNullOrEmpty(firstValue))
				firstValue = null;

			_StartValue = firstValue;

			FilterContext.Filters?.Where(f => f.FilterName == Name).ToList().ForEach(l => FilterContext.Filters?.Remove(l));

			// The entry is added back only when at least one end has a value. Clearing both boxes,
			// ("", "") to (null, null), leaves no entry for Name, so the filter drops out of
			// Filters.
			if (_StartValue != null || _EndValue != null)
				FilterContext.Filters?.Add(new Filtre
				{
					FilterName = Name,
					FilterValue1 = _StartValue,
					FilterValue2 = _EndValue,
					FilterType = 3
				});

			StateHasChanged();
		}
		protected virtual void String_EndValueChanged(string endValue)
		{
			if (string.IsNullOrEmpty(endValue))
				endValue = null;

			_EndValue = endValue;

			FilterContext.Filters?.Where(f => f.FilterName == Name).ToList().ForEach(l => FilterContext.Filters?.Remove(l));

			if (_StartValue != null || _EndValue != null)
				FilterContext.Filters?.Add(new Filtre
				{
					FilterName = Name,
					FilterValue1 = _StartValue,
					FilterValue2 = _EndValue,
					FilterType = 3
				});

			StateHasChanged();
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "accordion-item");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "accordion-header");
			builder.AddAttribute(4, "id", "accordion_header_" + AccordionId);
			builder.OpenElement(5, "div");
			// Open state lives only in the browser: data-bs-toggle and data-bs-target let
			// Bootstrap's collapse script show and hide the body.
			builder.AddAttribute(6, "class", "accordion-button fs-4 fw-semibold collapsed");
			builder.AddAttribute(7, "type", "button");
			builder.AddAttribute(8, "data-bs-toggle", "collapse");
			builder.AddAttribute(9, "data-bs-target", "#accordion_body_" + AccordionId);
			builder.AddAttribute(10, "aria-expanded", "true");
			builder.AddAttribute(11, "aria-controls", "accordion_body_" + AccordionId);
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "d-flex justify-content-between align-items-center w-100");
			builder.OpenComponent<TooltipLabel>(14);
			builder.AddComponentParameter(15, "Label", Caption);
			builder.AddComponentParameter(16, "LabelCssClass", "m-0 p-0 w-100");
			builder.AddComponentParameter(17, "TooltipEnabled", true);
			builder.AddComponentParameter(18, "TooltipText", Caption);
			builder.CloseComponent();
			// The badge uses the same format as the numeric filter; because of the normalization,
			// a cleared end shows no separator.
			if (_StartValue != null || _EndValue != null)
			{
				builder.OpenElement(19, "span");
				builder.AddAttribute(20, "class", "badge badge-primary me-2");
				builder.AddContent(21, _StartValue + (_EndValue != null ? " - " + _EndValue : ""));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(23, "div");
			builder.AddAttribute(24, "id", "accordion_body_" + AccordionId);
			builder.AddAttribute(25, "class", "accordion-collapse collapse");
			builder.AddAttribute(26, "aria-labelledby", "accordion_header_" + AccordionId);
			// With data-bs-parent, Bootstrap closes other panels under #filter_accordion when this
			// one opens.
			builder.AddAttribute(27, "data-bs-parent", "#filter_accordion");
			builder.OpenElement(28, "div");
			builder.AddAttribute(29, "class", "accordion-body");
			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "d-flex");

			// Each select box reports either a picked record through Selected or edited text
			// through TextChanged; both reach the same change method.
			builder.OpenComponent<QuavinexPageSelectBox<TModel, TPage>>(32);
			// The label text comes from the resource localizer.
			builder.AddComponentParameter(33, "Label", (string)Localizer["baslangic"]);
			builder.AddComponentParameter(34, "Selected", EventCallback.Factory.Create<TModel>(this, StartValueSelected));
			builder.AddComponentParameter(35, "Text", _StartValue);
			builder.AddComponentParameter(36, "TextChanged", EventCallback.Factory.Create<string>(this, val => String_StartValueChanged(val)));
			builder.AddComponentParameter(37, "TextFieldName", TextFieldName);
			builder.AddComponentParameter(38, "PageParameters", PageParameters);
			builder.AddComponentParameter(39, "PageFunctions", PageFunctions);
			builder.AddComponentParameter(40, "CurrentPage", CurrentPage);
			builder.CloseComponent();

			builder.OpenComponent<QuavinexPageSelectBox<TModel, TPage>>(42);
			builder.AddComponentParameter(43, "Label", (string)Localizer["bitis"]);
			builder.AddComponentParameter(44, "Selected", EventCallback.Factory.Create<TModel>(this, EndValueSelected));
			builder.AddComponentParameter(45, "Text", _EndValue);
			builder.AddComponentParameter(46, "TextChanged", EventCallback.Factory.Create<string>(this, val => String_EndValueChanged(val)));
			builder.AddComponentParameter(47, "TextFieldName", TextFieldName);
			builder.AddComponentParameter(48, "PageParameters", PageParameters);
			builder.AddComponentParameter(49, "PageFunctions", PageFunctions);
			builder.AddComponentParameter(50, "CurrentPage", CurrentPage);
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}
	}
}
