/*
 * Renders the masked and checkbox inputs with an info tooltip and drives the tooltip icon with
 * bUnit mouse and click events. Each test checks the "show" class on the rendered tooltip to trace
 * how hover and the click pin interact.
 */
using Bunit;
using Client.Components.InputGroups;

namespace Client.Components.Tests;

/// <summary>
/// The "?" info tooltip the input components share: hover shows it, a click pins it for four seconds.
/// </summary>
public class TooltipTests : ExampleContext
{
    /// <summary>
    /// Find throws when no tooltip element exists, so this also asserts that one was rendered.
    /// </summary>
    private static bool Shown(IRenderedComponent<QUAVINEXMaskedInput<string>> cut) => cut.Find(".global-tooltip").ClassList.Contains("show");

    [Fact]
    public void QUAVINEXMaskedInput_click_pins_the_tooltip_that_hover_has_shown()
    {
        var cut = Render<QUAVINEXMaskedInput<string>>(p => p.Add(x => x.Label, "Kod").Add(x => x.InfoTooltip, "Stok kodu"));

        Act(() => cut.Find(".tooltip-icon").MouseEnter());
        Act(() => cut.Find(".tooltip-icon").Click());
        Assert.True(Shown(cut));
        Act(() => cut.Find(".tooltip-icon").MouseLeave());
        // The pin outlasts the hover, so leaving the icon must not hide a pinned tooltip.
        Assert.True(Shown(cut));

        // A second click unpins, and because the pointer has already left, the tooltip hides at
        // once.
        Act(() => cut.Find(".tooltip-icon").Click());
        Assert.False(Shown(cut));
    }

    [Fact]
    public void QUAVINEXMaskedInput_mouse_leave_hides_again_once_a_pin_ends()
    {
        var cut = Render<QUAVINEXMaskedInput<string>>(p => p.Add(x => x.Label, "Kod").Add(x => x.InfoTooltip, "Stok kodu"));

        Act(() => cut.Find(".tooltip-icon").Click());
        // Pin then unpin, so the hover pair below must behave as if there had been no click.
        Act(() => cut.Find(".tooltip-icon").Click());
        Act(() => cut.Find(".tooltip-icon").MouseEnter());
        Act(() => cut.Find(".tooltip-icon").MouseLeave());
        Assert.False(Shown(cut));

        Act(() => cut.Find(".tooltip-icon").Click());
        // This polls until the pin runs out on its own; ten seconds leaves room beyond the pin
        // time.
        cut.WaitForAssertion(() => Assert.False(Shown(cut)), TimeSpan.FromSeconds(10));
        Act(() => cut.Find(".tooltip-icon").MouseEnter());
        Act(() => cut.Find(".tooltip-icon").MouseLeave());
        Assert.False(Shown(cut));
    }

    [Fact]
    public void QUAVINEXCheckboxInput_renders_its_tooltip_before_the_first_hover_for_the_placement_script()
    {
        var cut = Render<QUAVINEXCheckboxInput>(p => p.Add(x => x.Label, "Aktif").Add(x => x.InfoTooltip, "Kart kullanımda"));
        var tooltip = cut.Find(".global-tooltip");
        // The id is derived from the input's id, so the placement script can locate the tooltip
        // before any hover.
        Assert.Equal("tooltip-" + cut.Find("input").Id, tooltip.Id);
        Assert.False(tooltip.ClassList.Contains("show"));

        Act(() => cut.Find(".tooltip-icon").MouseEnter());
        Assert.True(cut.Find("#" + tooltip.Id).ClassList.Contains("show"));
        Act(() => cut.Find(".tooltip-icon").MouseLeave());
        Assert.False(cut.Find("#" + tooltip.Id).ClassList.Contains("show"));
    }
}
