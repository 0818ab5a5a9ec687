/*
 * A DevExpress combo box over the OPERASYON_BUTTONS states, bound to an integer T that holds the
 * enum's numeric value. The item list comes from DefaultDatas, which is built lazily from every
 * enum member and optionally filtered by the IgnoreDurums bit mask. OnParametersSetAsync sets the
 * text and value expressions and renders both the dropdown items and the edit box through
 * GetButton, which pairs GetButtonIcon with GetButtonText. When ForUretimMaster is set,
 * BuildRenderTree skips the editor and draws only the current state's icon and text.
 * Caller-supplied Dictionary entries override the built-in texts, while the static _GetButtonText
 * always returns the built-in ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading;
using System.Threading.Tasks;
using BYMModels.Enums;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Client.Components.Uretim
{
    public class BymIstasyonDurumComboBox<T> : DxComboBox<DurumModel<T>, T>
        where T : struct, INumber<T>, IComparable, IConvertible, ISpanFormattable, IComparable<T>, IEquatable<T>, IBinaryInteger<T>, IMinMaxValue<T>, ISignedNumber<T>, IUtf8SpanFormattable
    {
        /// <summary>
        /// Casting through object unboxes the enum, so this succeeds only when T is the enum's
        /// underlying integer type; any other T throws InvalidCastException.
        /// </summary>
        public static T DefaultValue => (T)(object)OPERASYON_BUTTONS.BASLANMADI;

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
        /// Lets callers bind a nullable value: reading widens Value, and writing null stores
        /// default(T), which is zero, instead of looking up DefaultValue.
        /// </summary>
        [Parameter]
        public T? NullableValue { get => Value; set => Value = value ?? default; }
        [Parameter]
        public EventCallback<T?> NullableValueChanged { get; set; }
        [Parameter]
        public bool ForUretimMaster { get; set; }
        /// <summary>
        /// Treated as a bit mask of states to hide from the list; see the filter in DefaultDatas.
        /// </summary>
        [Parameter]
        public OPERASYON_BUTTONS? IgnoreDurums { get; set; }
        /// <summary>
        /// Per-state text overrides that GetButtonText checks first; states missing here keep the
        /// built-in text.
        /// </summary>
        [Parameter]
        public Dictionary<OPERASYON_BUTTONS, string> Dictionary { get; set; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Without ForUretimMaster the normal DevExpress editor is rendered; with it the
            // component becomes a read-only label for the current state.
            if (!ForUretimMaster)
            {
                base.BuildRenderTree(__builder);
                return;
            }
            var durumData = DefaultDatas.FirstOrDefault(item => item.Value.Equals(Value));
            // A value absent from the list, for example one removed by IgnoreDurums, still gets a
            // label: a model is built on the spot with its text from GetButtonText.
            if (durumData == null)
            {
                durumData = new DurumModel<T>
                {
                    Value = Value,
                    Text = GetButtonText((OPERASYON_BUTTONS)Value.ToInt32(null))
                };
            }
            // The fixed sequence numbers let Blazor's diffing match these elements across renders.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"align-items-center d-flex {CssClass}");
            __builder.AddContent(2, GetButtonIcon((OPERASYON_BUTTONS)(object)durumData.Value));
            __builder.AddMarkupContent(3, "\r\n            ");
            __builder.OpenElement(4, "span");
            __builder.AddContent(5, durumData?.Text);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        /// <summary>
        /// Caches the LINQ query, not a materialized list, so each enumeration runs Select again.
        /// That creates fresh DurumModel instances and calls GetButtonText at that moment, which is
        /// why lookups elsewhere match on Value rather than on reference. Assigning the property
        /// replaces the cache, and assigning null makes the next read rebuild it.
        /// </summary>
        public IEnumerable<DurumModel<T>> DefaultDatas
        {
            get
            {
                if (defaultDatas != null)
                    return defaultDatas;
                var dataList = Enum.GetValues(typeof(OPERASYON_BUTTONS)).Cast<OPERASYON_BUTTONS>().Select(btn => new DurumModel<T>
                {
                    Text = GetButtonText(btn),
                    Value = (T)(object)btn
                });
                // An item is dropped when its value shares any bit with IgnoreDurums. With the
                // mask at 12 (binary 1100), a value of 4 is dropped, while 2 and 0 are kept, so a
                // zero-valued state can never be hidden this way.
                if (IgnoreDurums.HasValue)
                    dataList = dataList.Where(item => ((int)IgnoreDurums.Value & item.Value.ToInt32(null)) == 0);
                return defaultDatas = dataList;
            }
            set => defaultDatas = value;
        }

        private IEnumerable<DurumModel<T>> defaultDatas;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override Task OnParametersSetAsync()
        {
            // Reassigned on every parameter set so the displayed text follows the current Value.
            TextExpression = () => GetButtonText((OPERASYON_BUTTONS)(object)Value);
            ValueExpression = () => Value;
            // When the parent binds NullableValueChanged, selections are forwarded to it as T?,
            // replacing any ValueChanged callback set directly.
            if (NullableValueChanged.HasDelegate)
                ValueChanged = EventCallback.Factory.Create<T>(this, value => NullableValueChanged.InvokeAsync(value));
            // BeginUpdate and EndUpdate bracket the property changes so the editor applies them
            // together.
            BeginUpdate();
            DropDownWidthMode = DevExpress.Blazor.DropDownWidthMode.ContentOrEditorWidth;
            // The list can only be chosen from, never typed into.
            AllowUserInput = false;
            ItemDisplayTemplate = (model) => (__builder) =>
            {
                __builder.AddContent(6, GetButton(model.DataItem));
            }
            ;
            // The edit box reuses the item rendering; GetButton turns a null DataItem into the
            // default state.
            EditBoxDisplayTemplate = (model) => (__builder) =>
            {
                __builder.AddContent(7, GetButton(model.DataItem));
            };
            EndUpdate();
            return base.OnParametersSetAsync();
        }

        /// <summary>
        /// Returns the DefaultDatas query as it is; the cancellation token is not used.
        /// </summary>
        private async Task<IEnumerable<DurumModel<T>>> LoadDurumDataAsync(CancellationToken ct = default) => DefaultDatas;

        protected virtual RenderFragment GetButton(DurumModel<T> durum)
        {
            // A null model is replaced by the DefaultValue entry from the list. If that entry was
            // filtered out, a new one is built with the same value and its text from
            // GetButtonText.
            if (durum == null)
            {
                durum = DefaultDatas.FirstOrDefault(item => item.Value.Equals(DefaultValue)) ?? new DurumModel<T>
                {
                    Text = GetButtonText(OPERASYON_BUTTONS.BASLANMADI),
                    Value = (T)(object)OPERASYON_BUTTONS.BASLANMADI
                };
            }
            return (__builder) =>
            {
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "align-items-center d-flex");
                __builder.AddContent(10, GetButtonIcon((OPERASYON_BUTTONS)(object)durum.Value));
                __builder.AddMarkupContent(11, "\r\n                ");
                __builder.OpenElement(12, "span");
                __builder.AddContent(13, durum?.Text);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            ;
        }

        /// <summary>
        /// Maps each state to a Line Awesome icon class and a Bootstrap text colour. Any value
        /// other than the five named states gets the lock icon in the danger colour, matching the
        /// final fallback text in GetButtonText.
        /// </summary>
        protected virtual RenderFragment GetButtonIcon(OPERASYON_BUTTONS btn)
        {
            string icon;
            if (btn == OPERASYON_BUTTONS.BASLANMADI)
            {
                icon = "la-hourglass text-info";
            }
            else if (btn == OPERASYON_BUTTONS.BASLADI)
            {
                icon = "la-play text-primary";
            }
            else if (btn == OPERASYON_BUTTONS.DURDURULDU)
            {
                icon = "la-pause text-warning";
            }
            else if (btn == OPERASYON_BUTTONS.TAMAMLANDI)
            {
                icon = "la-check text-success";
            }
            else if (btn == OPERASYON_BUTTONS.PARK)
            {
                icon = "la-parking text-primary";
            }
            else
            {
                icon = "la-lock text-danger";
            }
            return (__builder) =>
            {
                __builder.OpenElement(14, "i");
                __builder.AddAttribute(15, "class", "mx-1 las " + icon);
                __builder.CloseElement();
            }
            ;
        }

        protected virtual string GetButtonText(OPERASYON_BUTTONS btn)
        {
            // A Dictionary entry takes precedence over the built-in text below.
            if (Dictionary.TryGetValue(btn, out var text))
                return text;
            if (btn == OPERASYON_BUTTONS.BASLANMADI)
            {
                return "Beklemede";
            }
            else if (btn == OPERASYON_BUTTONS.BASLADI)
            {
                return "Başladı";
            }
            else if (btn == OPERASYON_BUTTONS.DURDURULDU)
            {
                return "Durduruldu";
            }
            else if (btn == OPERASYON_BUTTONS.TAMAMLANDI)
            {
                return "Tamamlandı";
            }
            else if (btn == OPERASYON_BUTTONS.PARK)
            {
                return "Park";
            }
            else
            {
                return "İstasyon Kapalı";
            }
        }

        /// <summary>
        /// Static counterpart of GetButtonText for callers without an instance; it ignores
        /// Dictionary overrides.
        /// </summary>
        public static string _GetButtonText(OPERASYON_BUTTONS btn)
        {
            if (btn == OPERASYON_BUTTONS.BASLANMADI)
            {
                return "Beklemede";
            }
            else if (btn == OPERASYON_BUTTONS.BASLADI)
            {
                return "Başladı";
            }
            else if (btn == OPERASYON_BUTTONS.DURDURULDU)
            {
                return "Durduruldu";
            }
            else if (btn == OPERASYON_BUTTONS.TAMAMLANDI)
            {
                return "Tamamlandı";
            }
            else if (btn == OPERASYON_BUTTONS.PARK)
            {
                return "Park";
            }
            else
            {
                return "İstasyon Kapalı";
            }
        }
    }
}
