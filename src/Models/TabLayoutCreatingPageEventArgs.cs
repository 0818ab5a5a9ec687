/*
 * Carries the new page's GUID and parent page, both fixed at creation, plus a parameter dictionary
 * that stays settable.
 */
using Client.Components.General;
using Client.Components.Interface;

namespace Client.Components.Models;
public class TabLayoutCreatingPageEventArgs : TabLayoutEventArgs
{
    public TabLayoutCreatingPageEventArgs(TabPageLayout layout) : base(layout) { }

    public Guid GUID { get; init; }
    public ITabLayoutPage? Parent { get; init; }
    public Dictionary<string, object>? Parameters { get; set; }
}
