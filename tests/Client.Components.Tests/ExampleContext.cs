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
}
