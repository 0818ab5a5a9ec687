namespace Client.Components.General.Y_Grid;

/// <summary>
/// Grid editor types
/// </summary>
public enum GridEditorType
{
    Text,
    Integer,
    Double,
    ComboBox,
    PageSelectBox,
    SelectBox,
    Date,
    Time,
    DateTime,
    Checkbox,
    ReadOnly,
    Custom,
    Command
}
