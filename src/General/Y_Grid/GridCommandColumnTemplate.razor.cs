/*
 * Code-behind for a command-column cell template. It receives the GridView and the cell's display
 * context as parameters. Localization, permission, navigation, shortcut and loading services are
 * injected into it. Its after-render hook is empty.
 */
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Client.Components.General.Y_Grid
{
    public partial class GridCommandColumnTemplate : ComponentBase
    {
        [Parameter] public GridView Grid { get; set; }
        [Parameter] public GridCommandColumnCellDisplayTemplateContext Context { get; set; }

        [Inject] private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject] private Utilities.PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        
        [Inject] private ShortcutManager ShortcutManager { get; set; }
		[Inject] private LoadingManager LoadingManager { get; set; }

		/// <summary>
		/// The override has an empty body, so nothing runs after either the first render or any
		/// later render.
		/// </summary>
		protected override void OnAfterRender(bool firstRender)
        {
        }
    }
}
