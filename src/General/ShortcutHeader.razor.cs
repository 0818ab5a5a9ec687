/*
 * On the first render it hands a .NET reference to the StartShortcut script. That script then
 * calls HandleKeyup on every keyup, and HandleKeyup passes the key and modifier flags to
 * ShortcutManager.Trigger.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Client.Components.General;
public partial class ShortcutHeader : ComponentBase {
    protected override async Task OnAfterRenderAsync(bool firstRender) {
        // Limited to the first render because each StartShortcut call adds another pair of
        // document listeners.
        if (firstRender) {
            await js.InvokeVoidAsync("StartShortcut", DotNetObjectReference.Create(this));
        }
        await base.OnAfterRenderAsync(firstRender);
    }

    [JSInvokable("HandleKeyup")]
    public async Task HandleKeyup(string key, bool ctrlKey, bool shiftKey, bool altKey) {
        // Trigger runs on a task started through the task factory, not inline in the interop call.
        await Task.Factory.StartNew(() => {
            manager.Trigger(key, ctrlKey, altKey, shiftKey);
        });
    }
}
