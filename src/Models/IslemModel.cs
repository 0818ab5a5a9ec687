/*
 * Same shape as DurumModel: a signed binary integer Value with a Text, so short, int or long fit,
 * unsigned types do not.
 */
using System.Numerics;

namespace Client.Components.Models;
public class IslemModel<TModel> where TModel : struct, INumber<TModel>, IComparable, IConvertible, ISpanFormattable, IComparable<TModel>, IEquatable<TModel>, IBinaryInteger<TModel>, IMinMaxValue<TModel>, ISignedNumber<TModel>, IUtf8SpanFormattable
{
    public TModel Value { get; set; }
    public string Text { get; set; }
}
