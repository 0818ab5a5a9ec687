/*
 * Sides on which a tooltip can be placed, plus a Trace option.
 */
namespace Client.Components.Models;

public enum TooltipSides
{
    Top,
    Bottom,
    Left,
    Right,
    Trace
}
