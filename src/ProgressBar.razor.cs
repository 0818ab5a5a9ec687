/*
 * Progress bar that animates upward changes in 1-unit steps every 50 ms and drops instantly on
 * decrease.
 */
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Client.Components
{
    public class ProgressBar : DevExpress.Blazor.DxProgressBar
    {
        #region Parameters

        [Inject] private IStringLocalizer<Resources.Resource> Localizer { get; set; }
        [Inject] private PermissionManager permissionManager { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private ShortcutManager ShortcutManager { get; set; }
        [Inject] private LoadingManager LoadingManager { get; set; }

        #endregion Parameters

        #region Methods

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, new RenderFragment(inner => base.BuildRenderTree(inner)));
        }

        public async Task SetValue(double targetValue)
        {
            // Decreases skip the animation and the loop below.
            if (Value > targetValue)
            {
                Value = targetValue;
                await InvokeAsync(StateHasChanged);
                return;
            }
            // Example 10 → 12.5: after three 50 ms ticks Value goes 11, 12, 12.5, with Math.Min
            // stopping it from overshooting; an equal target does nothing.
            while (Value < targetValue)
            {
                await Task.Delay(50); // Adım genişliği ve hızı ayarlanabilir
                Value = Math.Min(Value + 1, targetValue);
                // InvokeAsync brings the re-render back onto the renderer's context after each
                // delay.
                await InvokeAsync(StateHasChanged);
            }
        }

        #endregion Methods
    }
}
