using Bunit;
using Client.Components.General;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.Extensions.DependencyInjection;

namespace Client.Components.Tests;

public class MenuTests : ExampleContext
{
    [Fact]
    public async Task J57_ShortcutHeader_passes_ctrl_alt_and_shift_to_the_manager_in_order()
    {
        var pressed = new List<ShortcutEventArgs>();
        ShortcutManager.AddFilter("F5", shiftKey: true);
        Services.GetRequiredService<ShortcutManager>().Pressed += (_, e) => pressed.Add(e);
        var header = Render<ShortcutHeader>();

        await header.Instance.HandleKeyup("F5", ctrlKey: false, shiftKey: true, altKey: false);

        var e = Assert.Single(pressed);
        Assert.Equal(("F5", false, true, false), (e.Key, e.CtrlKey, e.ShiftKey, e.AltKey));
    }
}
