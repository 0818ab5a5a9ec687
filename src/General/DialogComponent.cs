/*
 * Lets a derived dialog await its own closing: WaitAsync suspends until EndWait raises Closing,
 * whose handler clears the event and completes the task, so each wait ends once.
 */
namespace Client.Components.General;

using Microsoft.AspNetCore.Components;

public class DialogComponent : ComponentBase
{
    protected EventHandler Closing;
    protected virtual void EndWait()
    {
        Closing?.Invoke(this, EventArgs.Empty);
    }

    protected virtual async Task WaitAsync()
    {
        var waitHandle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Closing += (object sender, EventArgs e) =>
        {
            Closing = null;
            waitHandle.TrySetResult();
        };
        await waitHandle.Task;
    }
}
