/*
 * A DevExpress combo box over the OPERASYON_ISLEMLERI operations, bound to an integer T that holds
 * the enum's numeric value. DefaultDatas lists every enum member with its text, without any
 * filtering. OnParametersSetAsync sets the text and value expressions and renders both the
 * dropdown items and the edit box through GetButton, which combines GetButtonIcon and
 * GetButtonText. BuildRenderTree always draws the normal editor, since there is no read-only mode.
 * Caller-supplied Dictionary entries override the built-in texts, while the static _GetButtonText
 * always returns the built-in ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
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
using static BYMModels.Enums.OPERASYON_ISLEMLERI;

namespace Client.Components.Uretim
{
    public class BymIstasyonIslemComboBox<T> : DxComboBox<IslemModel<T>, T>
        where T : struct, INumber<T>, IComparable, IConvertible, ISpanFormattable, IComparable<T>, IEquatable<T>, IBinaryInteger<T>, IMinMaxValue<T>, ISignedNumber<T>, IUtf8SpanFormattable
    {
        /// <summary>
        /// Unboxes the enum member, so T must be the enum's underlying integer type or the cast
        /// throws.
        /// </summary>
        public static T DefaultValue => (T)(object)YENI_URETIM;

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
        /// Reading widens Value to T?, and writing null stores default(T), which is zero.
        /// </summary>
        [Parameter]
        public T? NullableValue { get => Value; set => Value = value ?? default; }
        [Parameter]
        public EventCallback<T?> NullableValueChanged { get; set; }
        /// <summary>
        /// Per-operation text overrides that GetButtonText checks before its built-in texts.
        /// </summary>
        [Parameter]
        public Dictionary<OPERASYON_ISLEMLERI, string> Dictionary { get; set; } = new();

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            base.BuildRenderTree(__builder);
        }

        /// <summary>
        /// Cached as a deferred query: each enumeration builds new IslemModel instances and reads
        /// Dictionary at that moment, so lookups compare by Value. Assigning null forces a rebuild
        /// on the next read.
        /// </summary>
        public IEnumerable<IslemModel<T>> DefaultDatas
        {
            get
            {
                if (defaultDatas != null)
                    return defaultDatas;
                var dataList = Enum.GetValues(typeof(OPERASYON_ISLEMLERI)).Cast<OPERASYON_ISLEMLERI>().Select(btn => new IslemModel<T>
                {
                    Text = GetButtonText(btn),
                    Value = (T)(object)btn
                });
                return defaultDatas = dataList;
            }
            set => defaultDatas = value;
        }

        private IEnumerable<IslemModel<T>> defaultDatas;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override Task OnParametersSetAsync()
        {
            // Reassigned on every parameter set so the shown text tracks the current Value.
            TextExpression = () => GetButtonText((OPERASYON_ISLEMLERI)(object)Value);
            ValueExpression = () => Value;
            // Forwards selections to NullableValueChanged as T?, overwriting any ValueChanged
            // callback the parent set directly.
            if (NullableValueChanged.HasDelegate)
                ValueChanged = EventCallback.Factory.Create<T>(this, value => NullableValueChanged.InvokeAsync(value));
            // Groups the property changes below into a single editor update.
            BeginUpdate();
            DropDownWidthMode = DevExpress.Blazor.DropDownWidthMode.ContentOrEditorWidth;
            // Users can only pick listed operations, not type text.
            AllowUserInput = false;

            ItemDisplayTemplate = (model) => (__builder) =>
            {
                __builder.AddContent(0, GetButton(model.DataItem));
            }
            ;
            // The edit box shares the item rendering; a null DataItem falls back to YENI_URETIM in
            // GetButton.
            EditBoxDisplayTemplate = (model) => (__builder) =>
            {
                __builder.AddContent(1, GetButton(model.DataItem));
            };
            EndUpdate();
            return base.OnParametersSetAsync();
        }

        protected virtual RenderFragment GetButton(IslemModel<T> islem)
        {
            // With no model, the YENI_URETIM entry is taken from the list. If an assigned
            // DefaultDatas lacks that entry, a new one is built.
            if (islem == null)
            {
                islem = DefaultDatas.FirstOrDefault(item => item.Value.Equals(DefaultValue)) ?? new IslemModel<T>
                {
                    Text = GetButtonText(YENI_URETIM),
                    Value = (T)Convert.ChangeType(YENI_URETIM, typeof(T))
                };
            }
            return (__builder) =>
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "align-items-center d-flex");
                __builder.AddContent(4, GetButtonIcon((OPERASYON_ISLEMLERI)(object)islem.Value));
                __builder.AddMarkupContent(5, "\r\n                ");
                __builder.OpenElement(6, "span");
                __builder.AddContent(7, islem?.Text);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            ;
        }

        /// <summary>
        /// Three named operations get their own icon and colour. Every other value, including the
        /// one shown as "İptal", gets the red times-circle icon.
        /// </summary>
        protected virtual RenderFragment GetButtonIcon(OPERASYON_ISLEMLERI btn)
        {
            string icon;
            if (btn == YENI_URETIM)
            {
                icon = "la-check text-success";
            }
            else if (btn == TADILAT_REVIZE)
            {
                icon = "la-tools text-primary";
            }
            else if (btn == TEKRAR_URETIM_REVIZE)
            {
                icon = "la-redo-alt text-warning";
            }
            else
            {
                icon = "la-times-circle text-danger";
            }
            return (__builder) =>
            {
                __builder.OpenElement(8, "i");
                __builder.AddAttribute(9, "class", "mx-1 las " + icon);
                __builder.CloseElement();
            }
            ;
        }

        protected virtual string GetButtonText(OPERASYON_ISLEMLERI btn)
        {
            // A Dictionary entry takes precedence over the built-in text below.
            if (Dictionary.TryGetValue(btn, out var text))
                return text;
            if (btn == YENI_URETIM)
            {
                return "Yeni Üretim";
            }
            else if (btn == TADILAT_REVIZE)
            {
                return "Revize (Tadilat)";
            }
            else if (btn == TEKRAR_URETIM_REVIZE)
            {
                return "Revize (Tekrar Üretim)";
            }
            else
            {
                return "İptal";
            }
        }

        /// <summary>
        /// Static version of GetButtonText for use without an instance; Dictionary overrides are
        /// not applied.
        /// </summary>
        public static string _GetButtonText(OPERASYON_ISLEMLERI btn)
        {
            if (btn == YENI_URETIM)
            {
                return "Yeni Üretim";
            }
            else if (btn == TADILAT_REVIZE)
            {
                return "Revize (Tadilat)";
            }
            else if (btn == TEKRAR_URETIM_REVIZE)
            {
                return "Revize (Tekrar Üretim)";
            }
            else
            {
                return "İptal";
            }
        }
    }
}
