/*
 * Footer button kinds and footer layout types for tab pages.
 */
namespace Client.Components.Models;

public enum TabLayoutFooterButtonType
{
    Unknown,
    Save,
    Delete,
    New,
    Back
}

public enum TabPageFooterType
{
    None = 0,
    SavePage = 1,
    ListPage = 2,
    /// <summary>
    /// Custom is 4, so the value 3 has no name.
    /// </summary>
    Custom = 4,
}
