/*
 * Gives a footer render fragment read-only access to the layout that is building it.
 */
using Client.Components.General;

namespace Client.Components.Models;

public class TabPageLayoutFooterCreatingContext
{
    public TabPageLayout TabPageLayout { get; }

    public TabPageLayoutFooterCreatingContext(TabPageLayout tabPageLayout)
    {
        TabPageLayout = tabPageLayout;
    }
}
