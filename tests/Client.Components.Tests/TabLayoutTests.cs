/*
 * Tests for the tabbed page workspace: opening and reactivating tabs, closing, drag-drop
 * reordering, saving and restoring, the 20-tab limit, popup pages and footer buttons. Host renders
 * the two modals before TabPageLayout. Layout methods are called through InvokeAsync so they run
 * on the renderer's dispatcher. Titles reads the tab captions in display order. The two nested
 * page classes give the tests a page that cancels its own closing and a list page that records
 * footer clicks.
 */
using System.Reflection;
using Bunit;
using Client.Components.Example.Components.Pages;
using Client.Components.Example.Data;
using Client.Components.General;
using Client.Components.Interface;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Client.Components.Tests;

public class TabLayoutTests : ExampleContext
{
    /// <summary>
    /// What MainLayout renders around the workspace: the loading popup and the message box first.
    /// </summary>
    IRenderedComponent<TabPageLayout> Host()
    {
        // The 21st-tab test reads its refusal message from a popup, so the message box has to be
        // rendered in the same context.
        Render<LoadingModal>();
        Render<MessageBoxModal>();
        return Render<TabPageLayout>();
    }

    static string[] Titles(IRenderedComponent<TabPageLayout> cut) => cut.FindAll(".responsive-title").Select(l => l.TextContent).ToArray();

    [Fact]
    public async Task TabPageLayout_opens_tabs_reactivates_equal_pages_and_picks_from_a_popup()
    {
        var cut = Host();
        var layout = cut.Instance;
        await cut.InvokeAsync(() => layout.OpenPage<StokSecimPage>(("n", 1)));
        await cut.InvokeAsync(() => layout.OpenPage<StokListePage>());
        // Opening StokSecimPage again with the same n=1 reactivates its tab instead of adding one,
        // so two titles remain and StokSecimPage is active.
        await cut.InvokeAsync(() => layout.OpenPage<StokSecimPage>(("n", 1)));
        Assert.Equal(["Stok Seçimi", "Stok Listesi"], Titles(cut));
        Assert.IsType<StokSecimPage>(layout.GetActivePage());

        await cut.InvokeAsync(() => layout.OpenPage<StokListePage>());
        var liste = Assert.IsType<StokListePage>(layout.GetActivePage());
        StokModel picked = null;
        // The callback added to the list page receives the pick; the list is passed as parent to
        // the page opened next, which shows up as a popup.
        liste.PageFunctions.Add(o => { picked = (StokModel)o; return Task.CompletedTask; });
        await cut.InvokeAsync(() => layout.OpenPage<StokSecimPage>(liste, true));
        // PageCount stays at two while the popup is open.
        Assert.Equal(2, layout.PageCount);
        cut.WaitForElements(".dxbl-popup tbody button");
        // The second row's button picks STK002. Afterwards the callback is removed from
        // PageFunctions and the popup closes.
        Act(() => cut.FindAll(".dxbl-popup tbody button")[1].Click());

        Assert.Equal("STK002", picked.stok_kodu);
        Assert.Empty(liste.PageFunctions);
        Assert.Empty(cut.FindAll(".dxbl-popup"));
    }

    [Fact]
    public async Task TabPageLayout_refuses_the_21st_tab_with_a_message()
    {
        var cut = Host();
        // The loop runs 21 times, i from 0 to 20, with a different n each time, so no call
        // reactivates an existing tab. Twenty tabs open, and the 21st produces the message
        // instead.
        for (int i = 0; i <= 20; i++)
            await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>(("n", i)));

        Assert.Equal(20, cut.Instance.PageCount);
        cut.WaitForAssertion(() => Assert.Contains("en fazla 20 sekme", cut.Find(".dxbl-popup").TextContent));
    }

    [Fact]
    public async Task TabPageLayout_saves_open_tabs_encrypted_and_restores_them()
    {
        var cut = Host();
        await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>(("n", 7)));
        cut.WaitForAssertion(() => Assert.Single(Titles(cut)));

        // The storage key comes from two fixed strings. The saved value is read back with the same
        // key plus a suffix and must contain the page type's full name.
        var key = MD5.TextToMD5("1-1-1", "usr-1-tablyt");
        var saved = await Services.GetRequiredService<ITabLayoutSessionManager>().GetAsync<string>(key);
        Assert.Contains(typeof(StokSecimPage).FullName, MD5.MD5ToText(saved, key + "tabcntnt"));

        // The layout finds saved page types in the entry assembly, which is the example app when it runs.
        var entry = Assembly.GetEntryAssembly();
        // The entry assembly is put back in finally, so a failed assertion cannot leave it changed
        // for other tests.
        Assembly.SetEntryAssembly(typeof(StokSecimPage).Assembly);
        try
        {
            var restored = Render<TabPageLayout>();
            restored.WaitForAssertion(() => Assert.Equal(["Stok Seçimi"], Titles(restored)));
            // n=7 survives the round trip; it is compared as text so its restored type does not
            // matter.
            Assert.Equal("7", restored.Instance.GetActivePage().PageParameters["n"].ToString());
        }
        finally { Assembly.SetEntryAssembly(entry); }
    }

    [Fact]
    public async Task DefaultFooterButtons_Geri_closes_the_page_and_Sil_is_disabled()
    {
        var cut = Host();
        await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>());
        var page = cut.Instance.GetActivePage();
        page.FooterType = TabPageFooterType.Custom;
        page.FooterFragment = await new DefaultFooterButtons(cut.Instance, page).GetDefaultFooterButtons();
        // The page's footer type is switched to Custom and the page is shown again, so the layout
        // renders the fragment built by DefaultFooterButtons.
        await cut.InvokeAsync(() => cut.Instance.ShowPage(page));

        Assert.True(cut.FindAll("footer button").Single(b => b.TextContent == "Sil").HasAttribute("disabled"));
        Act(() => cut.FindAll("footer button").Single(b => b.TextContent == "Geri").Click());
        // Geri closes the only open page, leaving none.
        cut.WaitForAssertion(() => Assert.Equal(0, cut.Instance.PageCount));
    }

    [Fact]
    public async Task TabPageLayout_reopening_a_second_page_type_activates_its_own_tab()
    {
        var cut = Host();
        await cut.InvokeAsync(() => cut.Instance.OpenPage<StokListePage>());
        await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>());
        await cut.InvokeAsync(() => cut.Instance.ShowPage(cut.Instance.GetOpenPageInstance<StokListePage>()));
        // StokListePage is active at this point, so this call must switch to the existing
        // StokSecimPage tab rather than add a third.
        await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>());

        Assert.Equal(2, cut.Instance.PageCount);
        Assert.IsType<StokSecimPage>(cut.Instance.GetActivePage());
    }

    [Fact]
    public async Task TabPageLayout_closing_a_popup_page_runs_its_OnClosingPage_which_can_cancel()
    {
        var cut = Host();
        await cut.InvokeAsync(() => cut.Instance.OpenPage<KeepOpenPage>(null, true));
        var page = cut.FindComponent<KeepOpenPage>().Instance;
        Act(() => cut.Find(".dxbl-popup .btn-close").Click());

        Assert.Equal(1, page.Closings);
        // The popup is still found inside the div whose id is the page's GUID, because
        // OnClosingPage set Cancel.
        Assert.NotNull(cut.Find($"div[id='{page.GUID}'] .dxbl-popup .btn-close"));
    }

    [Fact]
    public async Task TabPageLayout_drag_drop_reorder_keeps_every_tab()
    {
        var cut = Host();
        foreach (var title in new[] { "A", "B", "C" })
        {
            await cut.InvokeAsync(() => cut.Instance.OpenPage<StokSecimPage>(("n", title)));
            cut.WaitForAssertion(() => Assert.NotNull(cut.Instance.GetActivePage()));
            cut.Instance.GetActivePage().Title = title;
        }

        // The two entries together exchange the first two tabs; all three tabs must survive, with
        // B before A.
        await cut.InvokeAsync(() => cut.Instance.OnDragDroped([new() { oldIndex = 0, newIndex = 1 }, new() { oldIndex = 1, newIndex = 0 }]));

        Assert.Equal(["B", "A", "C"], Titles(cut));
    }

    [Fact]
    public async Task TabPageLayout_after_a_close_keeps_the_active_page_or_activates_the_nearest()
    {
        var cut = Host();
        var layout = cut.Instance;
        var pages = new Dictionary<string, ITabLayoutPage>();
        foreach (var title in new[] { "A", "B", "C", "D", "E", "F" })
        {
            await cut.InvokeAsync(() => layout.OpenPage<StokSecimPage>(("n", title)));
            cut.WaitForAssertion(() => Assert.NotNull(layout.GetActivePage()));
            (pages[title] = layout.GetActivePage()).Title = title;
        }
        string Active() => layout.GetActivePage()?.Title;
        Task Close(string title) => cut.InvokeAsync(() => layout.ClosePage(pages[title]));

        await cut.InvokeAsync(() => layout.ShowPage(pages["C"]));
        // Closing an inactive tab keeps the active one, so C stays after A goes. Closing the
        // active C activates its right neighbour D. Closing the inactive F keeps D. Closing the
        // active E, by then the last tab, activates D to its left.
        await Close("A");
        Assert.Equal("C", Active());
        await Close("C");
        Assert.Equal("D", Active());
        await Close("F");
        Assert.Equal("D", Active());
        await cut.InvokeAsync(() => layout.ShowPage(pages["E"]));
        await Close("E");
        Assert.Equal("D", Active());

        // Right-clicking tab B opens the tab menu. The chosen item must remove every tab after B,
        // leaving B alone and active even though D was active before.
        Act(() => cut.FindAll(".tab-item").First(t => t.TextContent.Contains('B')).ContextMenu());
        Act(() => cut.FindAll(".dxbl-context-menu button").Single(b => b.TextContent.Trim() == "Sağdaki Sekmeleri Kapat").Click());
        cut.WaitForAssertion(() => Assert.Equal(["B"], Titles(cut)));
        Assert.Equal("B", Active());
        // The .active class in the tab strip must follow the active page as well.
        Assert.Equal("B", cut.Find(".tab-item.active").TextContent.Trim());
    }

    [Fact]
    public async Task TabPageLayout_list_page_Sil_reaches_the_page()
    {
        var cut = Host();
        await cut.InvokeAsync(() => cut.Instance.OpenPage<FooterPage>());

        Act(() => cut.FindAll("footer button").Single(b => b.TextContent.Trim() == "Sil").Click());

        // The Sil footer click reaches the page's OnFooterButtonClicked as the Delete button type.
        Assert.Equal([TabLayoutFooterButtonType.Delete], cut.FindComponent<FooterPage>().Instance.Clicks);
    }

    /// <summary>
    /// A list page that records its footer clicks.
    /// </summary>
    public class FooterPage : KeepOpenPage, ITabLayoutPage
    {
        /// <summary>
        /// Clicks records the button type of each footer click, in order. FooterPage derives from
        /// KeepOpenPage, so it also cancels its own closing.
        /// </summary>
        public List<TabLayoutFooterButtonType> Clicks = [];
        /// <summary>
        /// The ListPage footer type is set in the constructor, so the layout already sees it when
        /// it first shows the page.
        /// </summary>
        public FooterPage() => FooterType = TabPageFooterType.ListPage;
        public Task OnFooterButtonClicked(TabLayoutFooterButtonClickedEvent e)
        {
            Clicks.Add(e.ButtonType);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A page that refuses to close.
    /// </summary>
    public class KeepOpenPage : ComponentBase, ITabLayoutPage
    {
        /// <summary>
        /// Closings counts OnClosingPage calls, so a test can prove that the close request reached
        /// the page.
        /// </summary>
        public int Closings;
        public ITabLayoutPage Parent { get; set; }
        public Guid GUID { get; set; }
        public string Title { get; set; } = "Açık";
        public string Id { get; set; }
        public bool SinglePage => false;
        public TabPageFooterType FooterType { get; set; }
        public TabLayoutFooterButtonType IgnoreFooterButtons { get; set; }
        public Dictionary<string, object> PageParameters { get; set; }
        public bool FromPopup { get; set; }
        public RenderFragment<TabPageLayoutFooterCreatingContext> FooterFragment { get; set; }

        public Task OnClosingPage(TabLayoutClosingPageEventArgs e)
        {
            Closings++;
            // Setting Cancel is what keeps the page, and its popup, open.
            e.Cancel = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Renders one fixed span; the tests check only the page's behaviour, not its content.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b) => b.AddMarkupContent(0, "<span class=\"keep-open\">açık</span>");

        public void Dispose() { }
    }
}
