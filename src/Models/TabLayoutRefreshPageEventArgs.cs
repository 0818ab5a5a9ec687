/*
 * Identifies the page being refreshed by its GUID and Index, both fixed at creation.
 */
using Client.Components.General;

namespace Client.Components.Models;
//Layout içerisindeki sayfanın yenilenmesi
public class TabLayoutRefreshPageEventArgs : TabLayoutEventArgs
{
    public TabLayoutRefreshPageEventArgs(TabPageLayout layout) : base(layout) { }

    public Guid GUID { get; init; }
    public int Index { get; init; }
}
