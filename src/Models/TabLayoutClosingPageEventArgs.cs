/*
 * Same fields as the any-page variant: the closing page's GUID and Index, with AskQuesiton
 * defaulting to true and Cancel to false.
 */
using Client.Components.General;

namespace Client.Components.Models;
//Aktif Page'in kapatılması çağrılan event
public class TabLayoutClosingPageEventArgs : TabLayoutEventArgs
{
    public bool AskQuesiton { get; set; } = true;

    public TabLayoutClosingPageEventArgs(TabPageLayout layout) : base(layout) { }

    public Guid GUID { get; init; }
    public int Index { get; init; }

    public bool Cancel { get; set; } = false;
}
