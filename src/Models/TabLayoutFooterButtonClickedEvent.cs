/*
 * Tells which footer button type was clicked in the given layout.
 */
using Client.Components.General;

namespace Client.Components.Models;

public class TabLayoutFooterButtonClickedEvent : TabLayoutEventArgs
{
    public TabLayoutFooterButtonClickedEvent(TabPageLayout layout) : base(layout) { }

    public TabLayoutFooterButtonType ButtonType { get; set; }
}
