/*
 * Renders one MessageBox component, captures its instance by component reference, and hands it to
 * the injected MessageBoxManager after the first render, so other code can reach the box through
 * the manager.
 */
using Client.Components.Resources;
using Client.Components.Utilities;
using Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Client.Components.General;

public class MessageBoxModal : ComponentBase
{
    private MessageBox MessageBox;

    [Inject]
    private MessageBoxManager manager { get; set; }

    [Inject]
    private IStringLocalizer<Resource> Localizer { get; set; }

    [Inject]
    private PermissionManager permissionManager { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; }

    [Inject]
    private ShortcutManager ShortcutManager { get; set; }

    [Inject]
    private LoadingManager LoadingManager { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MessageBox>(0);
        // The reference is assigned as the child is created, so the field stays null until
        // rendering has run.
        __builder.AddComponentReferenceCapture(1, (__value) =>
        {
            MessageBox = (MessageBox)__value;
        });
        __builder.CloseComponent();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Registration happens only on the first render, once the reference can exist; if no
        // reference was captured, nothing is registered.
        if (firstRender && MessageBox != null)
        {
            manager.SetMessageBox(MessageBox);
        }

        base.OnAfterRender(firstRender);
    }
}
