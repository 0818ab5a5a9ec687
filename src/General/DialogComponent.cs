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
        AutoResetEvent waitHandle = new AutoResetEvent(false);
        wx += (object sender, EventArgs e) =>
        {
            wx = null;
            waitHandle.Set();
        };
        await Task.Run(() =>
        {
            waitHandle.WaitOne();
        });
    }
}
