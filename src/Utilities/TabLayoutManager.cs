/*
 * Holds one TabPageLayout reference; GetTabLayout returns null until SetTabLayout is called.
 */
using Client.Components.General;

namespace Client.Components.Utilities;
public class TabLayoutManager
{
    TabPageLayout layout;
    public void SetTabLayout(TabPageLayout layout) => this.layout = layout;
    public TabPageLayout GetTabLayout() => layout;
}
