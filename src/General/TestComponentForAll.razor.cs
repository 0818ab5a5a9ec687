/*
 * Code-behind for markup that holds only a context menu with one item beginning a group; the class
 * itself holds a grid field.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;
public partial class TestComponentForAll : ComponentBase {
    IGrid grid;
}
