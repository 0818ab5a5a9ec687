/*
 * Turns the DevExpress loading panel into a fixed overlay. It is shaded, blocks content, hides the
 * indicator area, shows localized text and sits at z-index 10.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using System.Net.Http.Json;
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using Microsoft.Extensions.Localization;

namespace Client.Components.General
{
    public partial class LoadingPanelComponent : DxLoadingPanel
    {
        [Inject]
        private IStringLocalizer<Resource> Localizer { get; set; }
        [Inject] PermissionManager permissionManager { get; set; }
        [Inject] NavigationManager Navigation { get; set; }
        [Inject] ShortcutManager ShortcutManager { get; set; }

        [Inject]
        private LoadingManager LoadingManager { get; set; }



        /// <summary>
        /// These assignments run before the base and on every parameter update, so they override
        /// any values a caller passes for the same properties.
        /// </summary>
        protected override void OnParametersSet()
        {
            ApplyBackgroundShading = true;
            IsContentBlocked = true;
            IndicatorAreaVisible = false;
            Text = Localizer["yukleniyor"];
            ZIndex = 10;
            base.OnParametersSet();
        }
    }
}
