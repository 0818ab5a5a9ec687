/*
 * Renders a loading indicator inside a popup whose frame is made transparent, and hands that popup
 * to the injected LoadingManager after rendering. The inline style block uses the bg-loading-modal
 * class to strip background, border and shadow from the popup and its modal content, leaving only
 * the centered loading panel visible. This component never shows or hides the popup itself; it
 * only builds it and registers it.
 */
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Client.Components.General
{
    public partial class LoadingModal : ComponentBase
    {
        [Inject] private LoadingManager manager { get; set; } = default!;
        [Inject] private IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] private PermissionManager? permissionManager { get; set; } = default!;
        [Inject] private NavigationManager? Navigation { get; set; } = default!;
        [Inject] private ShortcutManager? ShortcutManager { get; set; } = default!;
        [Inject] private LoadingManager LoadingManager { get; set; } = default!;

        private Popup popup;
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<style>\r\n    .bg-loading-modal {\r\n        --bs-bg-opacity: 1;\r\n        background-color: transparent !important;\r\n        border: 0 !important;\r\n        box-shadow: none !important;\r\n    }\r\n\r\n        .bg-loading-modal .dxbl-modal-content {\r\n            --bs-bg-opacity: 1;\r\n            background-color: transparent !important;\r\n            border: 0 !important;\r\n            box-shadow: none !important;\r\n        }\r\n</style>\r\n");
            __builder.OpenComponent<Popup>(1);
            // Dragging, header, footer, closing by Escape and closing by outside click are all
            // passed false, so none of the popup's dismiss options is enabled here.
            __builder.AddComponentParameter(2, "AllowDrag", false);
            __builder.AddComponentParameter(3, "ShowHeader", false);
            __builder.AddComponentParameter(4, "ShowFooter", false);
            __builder.AddComponentParameter(5, "CloseOnEscape", false);
            __builder.AddComponentParameter(6, "CloseOnOutsideClick", false);
            __builder.AddComponentParameter(7, "CssClass", "bg-loading-modal");
            __builder.AddAttribute(8, "Body", (RenderFragment<IPopupElementInfo>)((DevExpress.Blazor.IPopupElementInfo context) => {
                return (__builder2) => {
                    {
                        __builder2.OpenElement(9, "div");
                        __builder2.AddAttribute(10, "class", "w-100 h-100 d-flex justify-content-center align-items-center");
                        __builder2.OpenComponent<DxLoadingPanel>(11);
                        __builder2.AddComponentParameter(12, "CssClass", "w-100");
                        // The panel itself is always visible inside the popup, so the indicator
                        // appears exactly when the popup is shown.
                        __builder2.AddComponentParameter(13, "Visible", true);
                        __builder2.AddComponentParameter(14, "ZIndex", 1);
                        __builder2.AddComponentParameter(15, "Text", (string)Localizer["yukleniyor"]);
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                };
            }));
            __builder.AddComponentReferenceCapture(16, __value => { popup = (Popup)__value; });
            __builder.CloseComponent();
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // The popup reference is captured during render, so it is set by the time this runs.
            // The manager receives it only while it reports having none, so the first LoadingModal
            // to render keeps that role and later renders or instances do not replace it.
            if (manager.IsPopupNull() && popup != null) manager.SetLoadingPopup(popup);
            base.OnAfterRender(firstRender);
        }
    }
}
