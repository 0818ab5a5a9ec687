/*
 * Describes closing a page of the layout, identified by GUID and Index; AskQuesiton starts as true
 * and Cancel as false.
 */
using Client.Components.General;
using Client.Components.Interface;

namespace Client.Components.Models;
//Layout'ta aktif olan bir sayfanın kapatılması
public class TabLayoutClosingAnyPageEventArgs : TabLayoutEventArgs
{
    public bool AskQuesiton { get; set; } = true;

    public TabLayoutClosingAnyPageEventArgs(TabPageLayout layout) : base(layout) { }

    public Guid GUID { get; init; }
    public int Index { get; init; }

    public bool Cancel { get; set; } = false;
}
