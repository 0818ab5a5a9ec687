namespace Client.Components.General;

using Microsoft.AspNetCore.Components;

public class DialogComponent : ComponentBase
{
    protected EventHandler wx;
    protected virtual void EndWait()
    {
        wx?.Invoke(this, EventArgs.Empty);
    }

    protected virtual async Task WaitAsync()
    {
        var waitHandle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        wx += (object sender, EventArgs e) =>
        {
            wx = null;
            waitHandle.TrySetResult();
        };
        await waitHandle.Task;
    }
}
