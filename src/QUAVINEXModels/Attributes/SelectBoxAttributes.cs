namespace QUAVINEXModels.Attributes;

/// <summary>
/// Marks a model property as a column of the lookup grid.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SelectBoxColumnAttribute : Attribute
{
    public string caption { get; set; } = "";
    public string width { get; set; } = "";
    public int minWidth { get; set; }
    public bool visable { get; set; } = true;

    /// <summary>
    /// Model type of a nested lookup shown in this column, if any.
    /// </summary>
    public Type? selectBoxType { get; set; }

    public Type? GetSelectBoxType() => selectBoxType;
}

/// <summary>
/// Marks the int id property of a lookup model.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SelectBoxIdentityColumnAttribute : Attribute
{
    public bool AllowZero { get; set; }
}

/// <summary>
/// Marks the display text property of a lookup model.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SelectBoxTextColumnAttribute : Attribute
{
}

/// <summary>
/// Marks the property a typed input value is matched against.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SelectBoxInputIdentityColumnAttribute : Attribute
{
}

/// <summary>
/// The text shown when several records are selected; "{0}" is replaced by the count.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SelectBoxMultiSelectionTextAttribute(string text) : Attribute
{
    public string text { get; } = text;
}
