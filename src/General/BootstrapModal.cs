/*
 * Shows a full-screen message dialog that the user must acknowledge, and lets the caller await
 * that acknowledgement. BuildRenderTree renders a Popup whose body shows Mesaj and whose footer
 * holds one danger button wired to Close, and it captures the Popup reference. ShowMessage stores
 * the text, shows the popup, re-renders and then awaits the base class's WaitAsync. Close clears
 * the text, hides the popup and calls EndWait(true), the counterpart in DialogComponent<bool> of
 * that wait. Popup is set only by the reference capture, so the component must have rendered
 * before ShowMessage is called.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Components.Models;
using Client.Components.Resources;
using Client.Components.Utilities;
using Microsoft.Extensions.Localization;

namespace Client.Components.General
{
    public class BootstrapModal:DialogComponent<bool>
    {
        [Inject] IStringLocalizer<Resource> Localizer { get; set; } = default!;
        [Inject] PermissionManager permissionManager { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private ShortcutManager ShortcutManager { get; set; } = default!;
        [Inject] Client.Services.LoadingManager LoadingManager { get; set; } = default!;
        protected Popup? Popup { get; set; }
        protected string Mesaj { get; set; } = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The body ignores the popup context and reads Mesaj when it renders, so it shows
            // whatever Mesaj held at the last render.
            RenderFragment<IPopupElementInfo> body = context => bodyBuilder =>
            {
                bodyBuilder.AddMarkupContent(7, "<div><i class=\"bi bi-exclamation-diamond fs-7x text-danger d-flex justify-content-center\"></i></div>\r\n        ");
                bodyBuilder.OpenElement(8, "div");
                bodyBuilder.AddAttribute(9, "class", "fs-2hx");
                bodyBuilder.AddContent(10, Mesaj);
                bodyBuilder.CloseElement();
            };

            RenderFragment<IPopupElementInfo> footer = context => footerBuilder =>
            {
                footerBuilder.OpenComponent<DxButton>(12);
                footerBuilder.AddComponentParameter(13, "RenderStyle", ButtonRenderStyle.Danger);
                footerBuilder.AddComponentParameter(14, "Text", "Okudum, anladım");
                footerBuilder.AddComponentParameter(15, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                footerBuilder.CloseComponent();
            };

            builder.OpenComponent<Popup>(0);
            builder.AddComponentParameter(1, "HeaderText", "BİLGİLENDİRME");
            builder.AddComponentParameter(2, "Width", "90vw");
            builder.AddComponentParameter(3, "Height", "90vh");
            // Escape, outside clicks and the header close button are all disabled, so the footer
            // button is the only way shown here to dismiss the dialog and reach EndWait.
            builder.AddComponentParameter(4, "CloseOnEscape", false);
            builder.AddComponentParameter(5, "CloseOnOutsideClick", false);
            builder.AddComponentParameter(17, "ShowCloseButton", false);
            builder.AddAttribute(6, "Body", body);
            builder.AddAttribute(11, "FooterTemplate", footer);
            // Popup stays null until the first render has attached this component.
            builder.AddComponentReferenceCapture(16, value => Popup = (Popup)value);
            builder.CloseComponent();
        }

        public async Task ShowMessage(string message)
        {
            Mesaj = message;
            await Popup?.Show();
            // Re-renders after showing so the body picks up the new Mesaj.
            StateHasChanged();
            await WaitAsync();
        }

        public async Task Close()
        {
            // Clearing the text keeps an old message from showing on the next render.
            Mesaj = "";
            Popup?.Close();
            EndWait(true);
        }
    }
}
