/*
 * Injects a NavigationManager, but its after-render hook has an empty body, so it never navigates.
 */
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;

public partial class RedirectLogin : ComponentBase
{
    [Inject]
    NavigationManager uriHelper { get; set; }
    protected override void OnAfterRender(bool firstRender) {
    }
}
