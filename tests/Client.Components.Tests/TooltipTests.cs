using Bunit;
using Client.Components.InputGroups;

namespace Client.Components.Tests;

/// <summary>
/// The "?" info tooltip the input components share: hover shows it, a click pins it for four seconds.
/// </summary>
public class TooltipTests : ExampleContext
{
    [Fact]
    public void J7_QUAVINEXCheckboxInput_renders_its_tooltip_before_the_first_hover_for_the_placement_script()
    {
        var cut = Render<QUAVINEXCheckboxInput>(p => p.Add(x => x.Label, "Aktif").Add(x => x.InfoTooltip, "Kart kullanımda"));
        var tooltip = cut.Find(".global-tooltip");
        Assert.Equal("tooltip-" + cut.Find("input").Id, tooltip.Id);
        Assert.False(tooltip.ClassList.Contains("show"));

        Act(() => cut.Find(".tooltip-icon").MouseEnter());
        Assert.True(cut.Find("#" + tooltip.Id).ClassList.Contains("show"));
        Act(() => cut.Find(".tooltip-icon").MouseLeave());
        Assert.False(cut.Find("#" + tooltip.Id).ClassList.Contains("show"));
    }
}
