/*
 * Carries one key press: the key string plus whether Ctrl, Alt and Shift were held. The
 * constructor takes them in a different order than the properties list them.
 */
namespace Client.Components.Models;

/// <summary>
/// Kısayol event argümanları
/// </summary>
public class ShortcutEventArgs
{
    public ShortcutEventArgs(string key, bool ctrlKey, bool altKey, bool shiftKey)
    {
        ShiftKey = shiftKey;
        AltKey = altKey;
        CtrlKey = ctrlKey;
        Key = key;
    }

    public string Key { get; set; }
    public bool CtrlKey { get; set; }
    public bool AltKey { get; set; }
    public bool ShiftKey { get; set; }
}
