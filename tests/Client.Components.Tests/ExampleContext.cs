using Bunit;
using Client.Components.Example;

namespace Client.Components.Tests;

/// <summary>
/// Renders components with the services the example registers; scripts answer with their defaults.
/// </summary>
public abstract class ExampleContext : BunitContext
{
    protected ExampleContext()
    {
        Services.AddExampleServices();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Finds and fires on the renderer's dispatcher in one step, so a re-render in between cannot swap the handler.
    /// </summary>
    protected void Act(Action action) => Renderer.Dispatcher.InvokeAsync(action).GetAwaiter().GetResult();
}
