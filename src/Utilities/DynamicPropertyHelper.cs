/*
 * Reads and writes one named property of a model instance as text, for callers that only deal in
 * strings. The constructor resolves the property once by reflection and throws straight away if it
 * is missing. GetValue renders the current value as a string. SetValue parses a string into the
 * property's exact type before assigning it.
 */
namespace Client.Components.Utilities;

using System.Reflection;

public class DynamicPropertyHelper<T>
{
    private readonly T _model;
    /// <summary>
    /// Resolved once in the constructor. GetProperty matches the name case-sensitively against
    /// public properties of the compile-time type T, not the model's runtime type.
    /// </summary>
    private readonly PropertyInfo _property;

    public DynamicPropertyHelper(T model, string propertyName)
    {
        _model = model;
        _property = typeof(T).GetProperty(propertyName)
            ?? throw new ArgumentException($"Property '{propertyName}' not found on type '{typeof(T).FullName}'");
    }

    /// <summary>
    /// A null property value becomes an empty string, so a null reads the same as an empty string
    /// value. Other values are rendered by their own ToString.
    /// </summary>
    public string GetValue() => 
        _property.GetValue(_model)?.ToString() ?? string.Empty;

    /// <summary>
    /// Only exact type matches are handled, so a nullable property such as int? or an enum falls to
    /// the final throw. A string that fails to parse for a supported type also ends there. For an
    /// int property, "12a" fails int.TryParse, no later branch matches the type, and
    /// NotSupportedException is thrown. String properties take the value unparsed.
    /// </summary>
    public void SetValue(string newValue)
    {
        if (_property.PropertyType == typeof(string))
            _property.SetValue(_model, newValue);
        else if (_property.PropertyType == typeof(int) && int.TryParse(newValue, out int intValue))
            _property.SetValue(_model, intValue);
        else if (_property.PropertyType == typeof(decimal) && decimal.TryParse(newValue, out decimal decimalValue))
            _property.SetValue(_model, decimalValue);
        else if (_property.PropertyType == typeof(double) && double.TryParse(newValue, out double doubleValue))
            _property.SetValue(_model, doubleValue);
        else if (_property.PropertyType == typeof(bool) && bool.TryParse(newValue, out bool boolValue))
            _property.SetValue(_model, boolValue);
        else if (_property.PropertyType == typeof(DateTime) && DateTime.TryParse(newValue, out DateTime dateValue))
            _property.SetValue(_model, dateValue);
        else if (_property.PropertyType == typeof(long) && long.TryParse(newValue, out long longValue))
            _property.SetValue(_model, longValue);
        else if (_property.PropertyType == typeof(float) && float.TryParse(newValue, out float floatValue))
            _property.SetValue(_model, floatValue);
        else if (_property.PropertyType == typeof(Guid) && Guid.TryParse(newValue, out Guid guidValue))
            _property.SetValue(_model, guidValue);
        else if (_property.PropertyType == typeof(byte) && byte.TryParse(newValue, out byte byteValue))
            _property.SetValue(_model, byteValue);
        else if (_property.PropertyType == typeof(short) && short.TryParse(newValue, out short shortValue))
            _property.SetValue(_model, shortValue);
        else if (_property.PropertyType == typeof(DateTimeOffset) && DateTimeOffset.TryParse(newValue, out DateTimeOffset dtoValue))
            _property.SetValue(_model, dtoValue);
        else if (_property.PropertyType == typeof(TimeSpan) && TimeSpan.TryParse(newValue, out TimeSpan timeValue))
            _property.SetValue(_model, timeValue);
        else if (_property.PropertyType == typeof(uint) && uint.TryParse(newValue, out uint uintValue))
            _property.SetValue(_model, uintValue);
        else if (_property.PropertyType == typeof(ulong) && ulong.TryParse(newValue, out ulong ulongValue))
            _property.SetValue(_model, ulongValue);
        else if (_property.PropertyType == typeof(ushort) && ushort.TryParse(newValue, out ushort ushortValue))
            _property.SetValue(_model, ushortValue);
        else if (_property.PropertyType == typeof(sbyte) && sbyte.TryParse(newValue, out sbyte sbyteValue))
            _property.SetValue(_model, sbyteValue);
        else
            throw new NotSupportedException($"Property type '{_property.PropertyType}' is not supported");
    }
}
