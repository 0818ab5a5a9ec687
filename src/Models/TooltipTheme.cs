/*
 * Tooltip color themes; Auto is the default value 0.
 */
namespace Client.Components.Models;

public enum TooltipTheme
{
    Auto,
    Light,
    Dark
}
