/*
 * Base event args that keep the TabPageLayout passed in, readable but never replaced.
 */
using Client.Components.General;

namespace Client.Components.Models;
public class TabLayoutEventArgs : EventArgs
{
    public TabPageLayout TabPageLayout { get; }
    public TabLayoutEventArgs(TabPageLayout tabPageLayout)
    {
        TabPageLayout = tabPageLayout;
    }
}
