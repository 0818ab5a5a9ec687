/*
 * Enumerations that configure a grid: column resizing, footer and detail-row display, alignment,
 * sort order, edit mode, new-row position, editor types, Enter-key direction and selection.
 */
namespace Client.Components.General.Y_Grid;

public enum ColumnResizeMode
{
    Disabled = 0,
    NextColumn = 1,
    ColumnsContainer = 2,
}

public enum FooterDisplayMode
{
    Auto,
    Never,
    Always
}

/// <summary>
/// Values start at 1, so default(GenelIskontoTur) is 0 and matches no named member.
/// </summary>
public enum GenelIskontoTur
{
    Yuzdelik = 1,
    Fiyat = 2,
    FiyatKdvli = 3,
}

public enum GridColumnAlignment
{
    Auto,
    Left,
    Center,
    Right,
}

public enum GridColumnSortOrder
{
    None,
    Ascending,
    Descending,
}

public enum GridDetailRowDisplayMode
{
    /// <summary>
    /// Starts at 1, unlike FooterDisplayMode, so the default value 0 is not a named mode.
    /// </summary>
    Auto = 1,
    Never = 2,
    Always = 3
}

public enum GridEditMode
{
    None = 0,
    EditCell = 1,
    EditRow = 2,
    EditForm = 3,
    PopupEditForm = 4,
}

public enum GridEditNewRowPosition
{
    Top = 0,
    Bottom = 1
}

public enum GridEditorType
{
    Command,
    ReadOnly,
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
    Custom
}

public enum GridEnterKeyDirection
{
    Row,
    Column,
}

public enum GridSelectionMode
{
    Single = 1,
    Multiple = 2,
}
