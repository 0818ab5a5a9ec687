/*
 * Sends the user to the login page after its first render.
 */
using Microsoft.AspNetCore.Components;

namespace Client.Components.General;

public partial class RedirectLogin : ComponentBase
{
    [Inject]
    NavigationManager uriHelper { get; set; }
    protected override void OnAfterRender(bool firstRender) {
        if (firstRender)
            uriHelper.NavigateTo("auth/login");
    }
}
