/*
 * Raises Pressed for key presses, optionally limited to a static list of key combinations shared
 * by all instances.
 */
using Client.Components.Models;

namespace Client.Components.Utilities;

public class ShortcutManager
{
    public event EventHandler<ShortcutEventArgs>? Pressed;

    static List<string> filter = [];
    public static bool UseFilter { get; set; } = false;

    public static void AddFilter(string key, bool ctrlKey = false, bool shiftKey = false, bool altKey = false)
    {
        UseFilter = true;

        string ctrl = ctrlKey ? "+ctrl" : "";
        string alt = altKey ? "+alt" : "";
        string shift = shiftKey ? "+shift" : "";
        // Modifiers are appended in the order ctrl, alt, shift, matching Trigger. AddFilter("S",
        // ctrlKey: true, shiftKey: true) stores "s+ctrl+shift", which Trigger("s", true, false,
        // true) rebuilds exactly.
        filter.Add(key.ToLower() + ctrl + alt + shift);
    }

    public void Trigger(string key, bool ctrl, bool alt, bool shift)
    {
        // Once any filter is added, unlisted keys are dropped without raising Pressed.
        if (UseFilter)
        {
            string ctrl_s = ctrl ? "+ctrl" : "";
            string alt_s = alt ? "+alt" : "";
            string shift_s = shift ? "+shift" : "";
            if (!filter.Contains(key.ToLower() + ctrl_s + alt_s + shift_s))
                return;
        }

        Pressed?.Invoke(this, new ShortcutEventArgs(key, ctrl, alt, shift));
    }
}
