/*
 * Closes the generic checkbox column over bool? so it can be used without a type argument.
 */
namespace Client.Components;

public class GridCheckboxColumn : GridCheckboxColumnBase<bool?>
{
}
