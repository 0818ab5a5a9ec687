/*
 * Extension methods that read select-box attributes off a model type by reflection. They find
 * which properties are columns and which one supplies the identity, the display text and the input
 * identity, plus a class-level text for multiple selections. Each lookup rescans the type's public
 * properties on every call, with no caching. The object overloads use the instance's runtime type.
 */
using QUAVINEXModels.Attributes;
using System.Reflection;

namespace Client.Components.Utilities;

public static class SelectBoxHelper
{
    /// <summary>
    /// Returns every marked property in GetProperties order, which reflection does not promise to
    /// be declaration order. The list is empty when no property is marked.
    /// </summary>
    public static List<(string propertyName, SelectBoxColumnAttribute attribute)> GetColumns(this Type cls)
    {
        List<(string, SelectBoxColumnAttribute)> result = new();
        foreach (PropertyInfo info in cls.GetProperties())
        {
            SelectBoxColumnAttribute? sbc_attr = info.GetCustomAttribute<SelectBoxColumnAttribute>();

            if (sbc_attr != null)
            {
                result.Add((info.Name, sbc_attr));
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first marked property found, or null. Any further marked properties are ignored.
    /// </summary>
    public static PropertyInfo? GetIdentityColumn(this Type cls)
    {
        foreach (PropertyInfo info in cls.GetProperties())
        {
            SelectBoxIdentityColumnAttribute? sbc_attr = info.GetCustomAttribute<SelectBoxIdentityColumnAttribute>();

            if (sbc_attr != null)
                return info;
        }
        return null;
    }

    public static int? GetIdentityColumnValue(this Type cls, object obj)
    {
        PropertyInfo? prop = cls.GetIdentityColumn();
        // The as cast yields null when the identity property is not an int, for example a long or
        // Guid. It also yields null when no property is marked or its value is null.
        return prop?.GetValue(obj) as int?;
    }

    public static int? GetIdentityColumnValue(this object obj) => obj.GetType().GetIdentityColumnValue(obj);

    public static PropertyInfo? GetTextColumn(this Type cls)
    {
        foreach (PropertyInfo info in cls.GetProperties())
        {
            SelectBoxTextColumnAttribute? sbc_attr = info.GetCustomAttribute<SelectBoxTextColumnAttribute>();

            if (sbc_attr != null)
                return info;
        }
        return null;
    }

    public static string? GetTextColumnValue(this Type cls, object obj)
    {
        PropertyInfo? prop = cls.GetTextColumn();
        return prop?.GetValue(obj) as string;
    }

    public static string? GetTextColumnValue(this object obj) => obj.GetType().GetTextColumnValue(obj);

    public static bool GetIdentityColumnAllowZero(this Type cls)
    {
        PropertyInfo? prop = cls.GetIdentityColumn();
        SelectBoxIdentityColumnAttribute? sbc_attr = prop?.GetCustomAttribute<SelectBoxIdentityColumnAttribute>();
        return sbc_attr != null && sbc_attr.AllowZero;
    }

    /// <summary>
    /// For example, a class text of "{0} selected" with count 3 gives "3 selected". Without the
    /// attribute the result is an empty string.
    /// </summary>
    public static string GetMultipleTextColumnValue(this Type cls, int count)
    {
        SelectBoxMultiSelectionTextAttribute? attribute = cls.GetCustomAttribute<SelectBoxMultiSelectionTextAttribute>();
        if (attribute != null)
        {
            return attribute.text.Replace("{0}", count.ToString());
        }
        return "";
    }

    public static PropertyInfo? GetInputIdentityColumn(this Type cls)
    {
        foreach (PropertyInfo info in cls.GetProperties())
        {
            SelectBoxInputIdentityColumnAttribute? attr = info.GetCustomAttribute<SelectBoxInputIdentityColumnAttribute>();

            if (attr != null)
                return info;
        }
        return null;
    }

    public static object? GetInputIdentityColumnValue(this Type cls, object obj)
    {
        PropertyInfo? prop = cls.GetInputIdentityColumn();
        return prop?.GetValue(obj) as object;
    }

    public static object? GetInputIdentityColumnValue(this object obj) => obj.GetType().GetInputIdentityColumnValue(obj);
}
