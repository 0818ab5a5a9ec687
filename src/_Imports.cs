using Client.Components.Utilities;
using Client.Services;
using GeneralModels.Enum;
using GeneralModels.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Client.Components
{
    public class _Imports
    {
        [Inject] private IStringLocalizer<Resources.Resource> Localizer { get; set; }
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Inject] private LoadingManager LoginManager { get; set; }

        protected void Execute() { }
    }
}
