/*
 * Base for dialog components that await their own closing: WaitAsync returns the value a later
 * EndWait passes.
 */
namespace Client.Components.General;

using Microsoft.AspNetCore.Components;

public class DialogComponent<T> : ComponentBase
{
    protected EventHandler<T> Closing;
    protected virtual void EndWait(T obj)
    {
        Closing?.Invoke(this, obj);
    }

    protected virtual async Task<T> WaitAsync()
    {
        T Out;
        // Continuations run asynchronously, not inside EndWait's call.
        var waitHandle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Out = default(T);
        Closing += (sender, e) =>
        {
            Out = e;
            // Clearing Closing detaches the handler after one close.
            Closing = null;
            waitHandle.TrySetResult();
        };
        await waitHandle.Task;
        return Out;
    }
}
