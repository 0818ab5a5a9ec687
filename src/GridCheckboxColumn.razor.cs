/*
 * Grid data column that shows a boolean-like value as an 'Evet' or 'Hayır' badge and filters it
 * with a three-state checkbox. Cell values of bool, int or short are read as booleans. Filter
 * choices are written back in the type given by T.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Client.Components;

public class GridCheckboxColumnBase<T> : DxGridDataColumn
{
    protected override void OnInitialized()
    {
        base.TextAlignment = GridTextAlignment.Center;

        base.OnInitialized();

        // The filter cell shows the filter value as checked, unchecked or indeterminate; clicking
        // can return to indeterminate, and each change is converted to T's kind before being
        // stored as the filter value.
        FilterRowCellTemplate = context => builder =>
        {
            builder.OpenComponent<DxCheckBox<bool?>>(0);
            builder.AddAttribute(1, "Checked", ConvertToBool(context.FilterRowValue));
            builder.AddAttribute(2, "CheckedChanged", EventCallback.Factory.Create<bool?>(_dummyReceiver, v =>
            {
                context.FilterRowValue = ConvertFromBool(v);
            }));
            builder.AddAttribute(3, "AllowIndeterminateStateByClick", true);
            builder.AddAttribute(4, "Alignment", CheckBoxContentAlignment.Center);
            builder.AddAttribute(5, "CssClass", "grid-checbox-marker-center-parent");
            builder.CloseComponent();
        };

        base.CellDisplayTemplate = context => builder =>
        {
            var isChecked = ConvertToBool(context.Value);

            if (isChecked == true)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "badge badge-light-success d-inline-flex align-items-center gap-1 px-3 py-2 fw-semibold");
                builder.OpenElement(2, "i");
                builder.AddAttribute(3, "class", "ki-duotone ki-check fs-6");
                builder.CloseElement();
                builder.AddContent(4, "Evet");
                builder.CloseElement();
            }
            else if (isChecked == false)
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "badge badge-light-secondary d-inline-flex align-items-center gap-1 px-3 py-2 fw-semibold");
                builder.OpenElement(2, "i");
                builder.AddAttribute(3, "class", "ki-duotone ki-minus fs-6");
                builder.CloseElement();
                builder.AddContent(4, "Hayır");
                builder.CloseElement();
            }
            //ish durumu badge göstermeyecek, boş bırakılacak
        };
    }

    /// <summary>
    /// Only an exact 1 counts as true for int and short, so 2 or -1 read as false; any other type,
    /// such as the string "true", reads as null.
    /// </summary>
    private bool? ConvertToBool(object value)
    {
        if (value == null) return null;
        if (value is bool boolValue) return boolValue;
        if (value is int intValue) return intValue == 1;
        if (value is short shortValue) return shortValue == 1;
        return null;
    }

    /// <summary>
    /// For T of int or short the checkbox state becomes 1, 0 or null in that type; any other T gets
    /// the bool? as is.
    /// </summary>
    private object ConvertFromBool(bool? value)
    {
        if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
        {
            return value.HasValue ? (value.Value ? 1 : 0) : null;
        }
        if (typeof(T) == typeof(short) || typeof(T) == typeof(short?))
        {
            return value.HasValue ? (short)(value.Value ? 1 : 0) : null;
        }
        return value;
    }

    /// <summary>
    /// Plain-object receiver for the filter callback; as it is not a component, the callback only
    /// runs its delegate.
    /// </summary>
    private static readonly object _dummyReceiver = new();
}
