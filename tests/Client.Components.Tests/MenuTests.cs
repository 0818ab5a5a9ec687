/*
 * bUnit tests for the small general components: the shortcut header, the context menu, the tooltip
 * wrappers, the permission-gated button, the collapsible tree section and the vertical separator.
 * Each test renders a component through the shared ExampleContext. It then drives the component
 * either by calling its public methods or by clicking rendered elements. Results are checked in
 * the produced markup or through values that callbacks write into local variables.
 */
using Bunit;
using Client.Components.General;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.Extensions.DependencyInjection;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Client.Components.Tests;

public class MenuTests : ExampleContext
{
    [Fact]
    public async Task ShortcutHeader_passes_ctrl_alt_and_shift_to_the_manager_in_order()
    {
        var pressed = new List<ShortcutEventArgs>();
        // AddFilter is called statically, before the header renders, and registers F5 with Shift
        // as the combination the keyup below sends; the assertion expects exactly one Pressed
        // event from it.
        ShortcutManager.AddFilter("F5", shiftKey: true);
        Services.GetRequiredService<ShortcutManager>().Pressed += (_, e) => pressed.Add(e);
        var header = Render<ShortcutHeader>();

        await header.Instance.HandleKeyup("F5", ctrlKey: false, shiftKey: true, altKey: false);

        var e = Assert.Single(pressed);
        // Comparing one tuple checks the key and all three modifier flags together; because only
        // Shift is true, a swap of the ctrl, alt and shift arguments would fail here.
        Assert.Equal(("F5", false, true, false), (e.Key, e.CtrlKey, e.ShiftKey, e.AltKey));
    }

    [Fact]
    public async Task ContextMenu_shows_added_items_and_runs_the_clicked_ones_callback()
    {
        var cut = Render<ContextMenu>();
        string clicked = null;
        cut.Instance.AddItem("Düzenle", "", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, e => clicked = "düzenle"));
        // The two AddItem overloads differ by one extra string argument. This item's callback
        // records e.ItemInfo.Text, so the later assertion shows that the clicked item's own text
        // reaches the handler.
        cut.Instance.AddItem("Sil", "text-danger", "bi bi-trash", EventCallback.Factory.Create<ContextMenuItemClickEventArgs>(this, e => clicked = e.ItemInfo.Text));

        // ShowAsync goes through InvokeAsync so it runs on the renderer's dispatcher; ClientX 10
        // and ClientY 20 are expected back as left:10px;top:20px in the menu's inline style.
        await cut.InvokeAsync(() => cut.Instance.ShowAsync(new MouseEventArgs { ClientX = 10, ClientY = 20 }));
        Assert.Contains("left:10px;top:20px", cut.Find(".dxbl-context-menu").GetAttribute("style"));
        Act(() => cut.Find(".dropdown-item.text-danger").Click());

        Assert.Equal("Sil", clicked);
        // Clicking an item is expected to close the menu, so no context-menu element may remain.
        Assert.Empty(cut.FindAll(".dxbl-context-menu"));
    }

    [Fact]
    public void TooltipElement_puts_the_tip_on_data_attributes()
    {
        // ChildContent is passed as raw markup so the test can check that the wrapper renders it
        // inside the element carrying the tip.
        var cut = Render<TooltipElement>(p => p.Add(x => x.Text, "Kaydet").Add(x => x.Side, TooltipSides.Bottom).Add(x => x.Delay, 300)
            .Add(x => x.Theme, TooltipTheme.Dark).Add(x => x.ChildContent, "<button>K</button>"));

        var tip = cut.Find("div[data-tip]");
        // The enum values Bottom and Dark are expected as lowercase strings, and the delay 300 as
        // its text form.
        Assert.Equal(("Kaydet", "bottom", "300", "dark"), (tip.GetAttribute("data-tip"), tip.GetAttribute("data-side"), tip.GetAttribute("data-delay"), tip.GetAttribute("data-theme")));
        Assert.NotNull(tip.QuerySelector("button"));
    }

    [Fact]
    public void TooltipLabel_titles_with_the_label_marks_required_and_clicks()
    {
        bool clicked = false;
        var cut = Render<TooltipLabel>(p => p.Add(x => x.Label, "Stok Kodu").Add(x => x.For, "kod").Add(x => x.Required, true)
            .Add(x => x.OnClick, () => clicked = true));

        var label = cut.Find("label");
        Assert.Equal(("tooltip", "Stok Kodu", "kod"), (label.GetAttribute("data-bs-toggle"), label.GetAttribute("data-bs-title"), label.GetAttribute("for")));
        Assert.Contains("quavinex-required-label", label.ClassName);
        Act(() => label.Click());
        Assert.True(clicked);

        // On re-render, TooltipText replaces Label as the title. Disabling the tooltip then leaves
        // data-bs-title present but empty: GetAttribute returns an empty string, not null.
        cut.Render(p => p.Add(x => x.TooltipText, "Ürün kodu").Add(x => x.Required, false));
        Assert.Equal("Ürün kodu", cut.Find("label").GetAttribute("data-bs-title"));
        cut.Render(p => p.Add(x => x.TooltipEnabled, false));
        Assert.Equal("", cut.Find("label").GetAttribute("data-bs-title"));
    }

    [Fact]
    public void QuavinexTooltipButton_hides_without_the_permission()
    {
        var allowed = Render<QuavinexTooltipButton>(p => p.Add(x => x.Text, "Sil").Add(x => x.Permission, "stok.sil"));
        // The two buttons differ only by permission. The assertions expect the context to grant
        // stok.sil and not cari.sil, and a denied button renders no button element at all.
        var denied = Render<QuavinexTooltipButton>(p => p.Add(x => x.Text, "Sil").Add(x => x.Permission, "cari.sil"));

        Assert.Equal("Sil", allowed.Find("button").TextContent);
        Assert.Empty(denied.FindAll("button"));
    }

    [Fact]
    public void QuavinexTreeContent_shows_a_titled_section_open_or_collapsed()
    {
        var cut = Render<QuavinexTreeContent>(p => p.Add(x => x.Title, "Fiyatlar").Add(x => x.TreeViewOpened, false).Add(x => x.ChildContent, "<p>liste</p>"));

        var header = cut.Find(".accordion-header");
        Assert.Equal("Fiyatlar", header.TextContent.Trim());
        Assert.Contains("collapsed", header.ClassName);
        // The header's data-bs-target value is used as a CSS selector to find the body, which also
        // checks that the header and body are linked.
        var body = cut.Find(header.GetAttribute("data-bs-target"));
        Assert.DoesNotContain("show", body.ClassList);
        Assert.NotNull(body.QuerySelector("p"));

        // Re-rendering with TreeViewOpened true must add the show class, so the section's state
        // follows the parameter and not only the first render.
        cut.Render(p => p.Add(x => x.TreeViewOpened, true));
        Assert.Contains("show", cut.Find(".collapse").ClassList);
    }

    [Fact]
    public void VerticalSeparator_draws_a_right_border_with_extra_classes()
    {
        var rule = Render<VerticalSeparator>(p => p.Add(x => x.CssClass, "mx-2")).Find("div");

        Assert.Contains("mx-2", rule.ClassList);
        // The extra CssClass is checked in the class list, while the border is checked in the
        // inline style.
        Assert.Contains("border-right", rule.GetAttribute("style"));
    }
}
