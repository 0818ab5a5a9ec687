/*
 * Identifies the selected page by GUID and Index; Index stays -1 when the creator does not set it.
 */
using Client.Components.General;

namespace Client.Components.Models;
//Layout içerisindeki sayfanın aktif olması
public class TabLayoutSelectedEventArgs : TabLayoutEventArgs
{
    public int Index { get; init; } = -1;

    public TabLayoutSelectedEventArgs(TabPageLayout tabPageLayout) : base(tabPageLayout)
    {
    }

    public Guid GUID { get; init; }
}
