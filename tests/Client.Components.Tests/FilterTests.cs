/*
 * Drives the filter panel and its filter components through the rendered markup and reads the
 * outcome through GetActiveFilters. Filters renders a FilterComponent for page 'stok-liste' and
 * grid 'stok-grid', counts OnFilterApply calls in applied and hosts whatever filter fragment a
 * test passes; saved filters land in ExampleData, whose Filtreler list the tests inspect. DOM
 * events go through Act so the element lookup and the event run together on the dispatcher. Filter
 * types appear as numbers in the assertions: 1 for the value list, 2 for a custom date range, 3
 * for a range and 4 for a date preset.
 */
using AngleSharp.Dom;
using Bunit;
using Client.Components.Example.Components.Pages;
using Client.Components.Example.Data;
using Client.Components.FilterComponent;
using Client.Components.General;
using Client.Components.Models;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Client.Components.Utilities;

namespace Client.Components.Tests;

using FilterComponent = Client.Components.FilterComponent.FilterComponent;

public class FilterTests : ExampleContext
{
    /// <summary>
    /// xUnit creates a new class instance per test, so the count starts at zero in each.
    /// </summary>
    int applied;
    /// <summary>
    /// Tests seed and inspect saved filters through this service and expect the components to see
    /// the same data.
    /// </summary>
    ExampleData Data => Services.GetRequiredService<ExampleData>();

    /// <summary>
    /// Saved filters carry these page and grid IDs, which the seeded filters below match.
    /// </summary>
    IRenderedComponent<FilterComponent> Filters(RenderFragment filters) => Render<FilterComponent>(p => p
        .Add(x => x.PageId, "stok-liste").Add(x => x.GridId, "stok-grid")
        .Add(x => x.OnFilterApply, () => applied++)
        .Add(x => x.FiltersFragment, filters));

    /// <summary>
    /// A two-box range filter over StokModel whose Name and Caption are the same; InputGroupType
    /// decides what the boxes accept, Double for prices and AllowAll for codes.
    /// </summary>
    static RenderFragment Range(string name, InputGroupType type) => b =>
    {
        b.OpenComponent<CustomRangeFilterComponent<StokModel>>(0);
        b.AddAttribute(1, "Name", name);
        b.AddAttribute(2, "Caption", name);
        b.AddAttribute(3, "InputType", type);
        b.CloseComponent();
    };

    /// <summary>
    /// Buttons are matched by the icon element inside them, and the first match wins.
    /// </summary>
    static IElement Button(IRenderedComponent<FilterComponent> cut, string icon) => cut.FindAll("button").First(b => b.QuerySelector(icon) != null);

    /// <summary>
    /// Answers the message box; its answer comes back through a thread-pool wait, hence the longer timeout.
    /// </summary>
    void Evet(IRenderedComponent<FilterComponent> cut) =>
        cut.WaitForAssertion(() => Act(() => cut.FindAll(".dxbl-popup button").Single(b => b.TextContent == "Evet").Click()), TimeSpan.FromSeconds(5));

    [Fact]
    public void FilterComponent_applies_saves_and_deletes_filters_through_the_host_delegates()
    {
        var cut = Filters(Range("fiyat", InputGroupType.Double));
        // Only the upper bound is typed, so the filter has a null FilterValue1 and '1' as
        // FilterValue2.
        Act(() => cut.Find("input[placeholder=Max]").Input("1"));
        Act(() => cut.FindAll("button").Single(b => b.TextContent == "Filtreleri Uygula").Click());

        // One click on the apply button is expected to leave a count of two, so OnFilterApply is
        // raised once besides the click.
        Assert.Equal(2, applied);
        var filter = Assert.Single(cut.Instance.GetActiveFilters(true));
        Assert.Equal(("fiyat", 3, null, "1"), (filter.FilterName, filter.FilterType, filter.FilterValue1, filter.FilterValue2));

        // Saving opens a popup asking for a name, and 'Kaydet' stores the filter in ExampleData.
        Act(() => Button(cut, ".fa-save").Click());
        Act(() => cut.Find(".dxbl-popup input").Input("Ucuz"));
        Act(() => cut.FindAll(".dxbl-popup button").Single(b => b.TextContent == "Kaydet").Click());
        var saved = Assert.Single(Data.Filtreler);
        // The master keeps the typed name as kod along with the grid ID, and its single detail row
        // keeps the upper bound in deger2.
        Assert.Equal(("Ucuz", "stok-grid", "1"), (saved.master.kod, saved.master.grid, saved.detayList.Single().deger2));

        Act(() => Button(cut, ".fa-list").Click());
        // The list popup shows each saved filter with a trash icon; clicking the icon's parent
        // button deletes it from ExampleData.
        Act(() => cut.Find(".dxbl-popup .fa-trash").ParentElement.Click());
        Assert.Empty(Data.Filtreler);
    }

    [Fact]
    public void FilterComponent_applies_the_default_filter_on_load_and_updates_one_saved_under_its_name()
    {
        // ondeger = 1 makes this the default filter, so the panel loads its lower bound '2' on
        // render and applies it.
        Data.SaveFilter(new() { master = new() { kod = "Ucuz", ondeger = 1, sayfaadi = "stok-liste", grid = "stok-grid" }, detayList = [new() { adi = "fiyat", deger1 = "2", filtre_tur = 3 }] });
        var cut = Filters(Range("fiyat", InputGroupType.Double));

        cut.WaitForAssertion(() => Assert.Equal("2", cut.Instance.GetActiveFilters(true).Single().FilterValue1));
        // Loading the default raised OnFilterApply exactly once.
        Assert.Equal(1, applied);

        Act(() => cut.Find("input[placeholder=Min]").Input("3"));
        Act(() => Button(cut, ".fa-save").Click());
        // With a saved filter selected, a message box comes before the name popup, so the popup
        // input is awaited instead of found at once.
        Evet(cut);
        cut.WaitForElement(".dxbl-popup input", TimeSpan.FromSeconds(5));
        Act(() => cut.Find(".dxbl-popup input").Input("Ucuz"));
        Act(() => cut.FindAll(".dxbl-popup button").Single(b => b.TextContent == "Kaydet").Click());
        // Saving under the existing name raises a second message box; answering it updates that
        // filter, so Filtreler still holds a single entry.
        Evet(cut);

        // The update lands only after the answer has been processed, hence the wait; the lower
        // bound now reads '3'.
        cut.WaitForAssertion(() => Assert.Equal("3", Data.Filtreler.Single().detayList.Single().deger1), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void FilterComponent_deleting_a_saved_filter_leaves_no_filter_selected()
    {
        // Neither seeded filter sets ondeger, so nothing is applied on load.
        Data.SaveFilter(new() { master = new() { kod = "Ucuz", sayfaadi = "stok-liste", grid = "stok-grid" }, detayList = [new() { adi = "fiyat", deger1 = "2", filtre_tur = 3 }] });
        Data.SaveFilter(new() { master = new() { kod = "Pahalı", sayfaadi = "stok-liste", grid = "stok-grid" }, detayList = [new() { adi = "fiyat", deger1 = "50", filtre_tur = 3 }] });
        var cut = Filters(Range("fiyat", InputGroupType.Double));

        Act(() => Button(cut, ".fa-list").Click());
        // The second trash icon deletes 'Pahalı' and leaves 'Ucuz'.
        Act(() => cut.FindAll(".dxbl-popup .fa-trash")[1].ParentElement.Click());

        Assert.Equal("Ucuz", Data.Filtreler.Single().master.kod);
        // After the delete, the selection is a filter whose master id is -1, and no filter is
        // active.
        Assert.Equal(-1, cut.Instance.SelectedFilter.master.id);
        Assert.Empty(cut.Instance.GetActiveFilters(true));
    }

    [Fact]
    public void CustomFilterComponent_makes_a_value_list_filter_quoted_for_strings()
    {
        var cut = Filters(b =>
        {
            b.OpenComponent<CustomFilterComponent<StokModel>>(0);
            b.AddAttribute(1, "Name", "stok_kodu");
            b.AddAttribute(2, "Items", Data.Stoklar);
            b.AddAttribute(3, "TextFieldName", "stok_adi");
            b.AddAttribute(4, "ValueFieldName", "stok_kodu");
            b.CloseComponent();
            b.OpenComponent<CustomFilterComponent<string>>(5);
            b.AddAttribute(6, "Name", "birim");
            b.AddAttribute(7, "Items", new List<string> { "AD", "KG" });
            b.CloseComponent();
        });
        // Both dropdowns are opened, so their items form one list in document order: 0 to 3 are
        // the four stocks and 4 onward the units.
        Act(() => cut.FindAll(".dxbl-dropdown-box > input")[0].Click());
        Act(() => cut.FindAll(".dxbl-dropdown-box > input")[1].Click());
        Act(() => cut.FindAll(".dxbl-list-box li")[0].Click());
        Act(() => cut.FindAll(".dxbl-list-box li")[2].Click());
        Act(() => cut.FindAll(".dxbl-list-box li")[4].Click());
        Act(() => cut.FindAll(".dxbl-list-box li")[5].Click());

        var filters = cut.Instance.GetActiveFilters(true);
        // The StokModel list joins its value-field codes bare, while the plain string list wraps
        // each item in single quotes.
        Assert.Equal(("STK001,STK003", 1), (filters[0].FilterValue1, filters[0].FilterType));
        Assert.Equal("'AD','KG'", filters[1].FilterValue1);
    }

    [Fact]
    public void CustomFilterComponent_date_range_keeps_a_lone_bound_and_restores_it()
    {
        // IsDateRange switches the value-list component to two date inputs; the fragment is kept
        // so it can be rendered again later.
        RenderFragment dates = b =>
        {
            b.OpenComponent<CustomFilterComponent<string>>(0);
            b.AddAttribute(1, "Name", "tarih");
            b.AddAttribute(2, "IsDateRange", true);
            b.CloseComponent();
        };
        var cut = Filters(dates);
        (string, string) Range() => cut.Instance.GetActiveFilters(true).Select(f => (f.FilterValue1, f.FilterValue2)).SingleOrDefault();
        // Index 0 is the start date input and 1 the end date input.
        IElement Date(int i) => cut.FindAll(".accordion-body input[type=date]")[i];

        Act(() => Date(0).Change("2024-01-01"));
        Act(() => Date(1).Change("2024-01-31"));
        // Clearing one bound keeps the other, and the cleared side becomes null instead of the
        // filter being dropped.
        Act(() => Date(0).Change(""));
        Assert.Equal((null, "2024-01-31"), Range());
        Act(() => Date(0).Change("2024-01-01"));
        Act(() => Date(1).Change(""));
        Assert.Equal(("2024-01-01", null), Range());

        // Rendering an empty fragment and then the same fragment again rebuilds the component; the
        // start date must come back in both the input and the active filter, with the end input
        // empty.
        cut.Render(p => p.Add(x => x.FiltersFragment, _ => { }));
        cut.Render(p => p.Add(x => x.FiltersFragment, dates));
        Assert.Equal(["2024-01-01", ""], cut.FindAll(".accordion-body input[type=date]").Select(i => i.GetAttribute("value")));
        Assert.Equal(("2024-01-01", null), Range());
    }

    [Fact]
    public void CustomRangeFilterComponent_makes_a_range_filter_from_text_inputs()
    {
        // AllowAll lets the boxes take text codes, which become the two bounds of a type 3 filter.
        var cut = Filters(Range("stok_kodu", InputGroupType.AllowAll));
        Act(() => cut.FindAll(".accordion-body input")[0].Input("STK001"));
        Act(() => cut.FindAll(".accordion-body input")[1].Input("STK003"));

        // The assertion is retried until the range shows up after the input events.
        cut.WaitForAssertion(() =>
        {
            var filter = cut.Instance.GetActiveFilters(true).Single();
            Assert.Equal((3, "STK001", "STK003"), (filter.FilterType, filter.FilterValue1, filter.FilterValue2));
        });
    }

    [Fact]
    public void PageRangeFilterComponent_makes_a_code_range_from_its_two_boxes()
    {
        var cut = Filters(b =>
        {
            // The second type argument is the picker page; only the two text boxes are used here.
            b.OpenComponent<PageRangeFilterComponent<StokModel, StokSecimPage>>(0);
            b.AddAttribute(1, "Name", "stok_kodu");
            b.AddAttribute(2, "TextFieldName", "stok_kodu");
            b.CloseComponent();
        });
        // These boxes are driven by Change events rather than Input.
        Act(() => cut.FindAll(".accordion-body input")[0].Change("STK001"));
        Act(() => cut.FindAll(".accordion-body input")[1].Change("STK003"));

        var filter = cut.Instance.GetActiveFilters(true).Single();
        Assert.Equal((3, "STK001", "STK003"), (filter.FilterType, filter.FilterValue1, filter.FilterValue2));
    }

    [Fact]
    public async Task PageRangeFilterComponent_takes_picker_page_picks_and_keeps_a_lone_bound()
    {
        // Each picker button click adds a callback to this list, and calling it with a row acts as
        // a pick from the page.
        var functions = new List<Func<object, Task>>();
        var cut = Filters(b =>
        {
            b.OpenComponent<PageRangeFilterComponent<StokModel, StokSecimPage>>(0);
            b.AddAttribute(1, "Name", "stok_kodu");
            b.AddAttribute(2, "TextFieldName", "stok_kodu");
            b.AddAttribute(3, "PageFunctions", functions);
            b.CloseComponent();
        });
        (string, string) Range() => cut.Instance.GetActiveFilters(true).Select(f => (f.FilterValue1, f.FilterValue2)).SingleOrDefault();

        Act(() => cut.FindAll(".accordion-body button")[0].Click());
        // Stoklar[1] is STK002, so the lower bound becomes that code, read through TextFieldName.
        await cut.InvokeAsync(() => functions[0](Data.Stoklar[1]));
        Act(() => cut.FindAll(".accordion-body button")[1].Click());
        await cut.InvokeAsync(() => functions[1](Data.Stoklar[3]));
        Assert.Equal(("STK002", "STK004"), Range());
        // Picks also fill the boxes' value attributes, not only the filter.
        Assert.Equal(["STK002", "STK004"], cut.FindAll(".accordion-body input").Select(i => i.GetAttribute("value")));

        // Clearing either box keeps the other bound.
        Act(() => cut.FindAll(".accordion-body input")[0].Change(""));
        Assert.Equal((null, "STK004"), Range());
        Act(() => cut.FindAll(".accordion-body input")[0].Change("STK001"));
        Act(() => cut.FindAll(".accordion-body input")[1].Change(""));
        Assert.Equal(("STK001", null), Range());
    }

    [Fact]
    public void DateFilterComponent_stores_a_preset_key_or_a_custom_range()
    {
        var cut = Filters(b =>
        {
            b.OpenComponent<DateFilterComponent>(0);
            b.AddAttribute(1, "Name", "tarih");
            b.CloseComponent();
        });
        var filter = cut.Instance.GetActiveFilters(true).Single();
        // With no choice made, the date filter stores preset key '1' as type 4, while
        // GetActiveFilters(false) resolves that key to today's date.
        Assert.Equal((4, "1"), (filter.FilterType, filter.FilterValue1));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), cut.Instance.GetActiveFilters(false).Single().FilterValue1);

        Act(() => cut.Find(".accordion-body .dxbl-combobox .flex-grow-1").Click());
        // Choosing 'Özel' switches to a custom range of type 2, running from today to tomorrow.
        Act(() => cut.FindAll(".accordion-body .dxbl-combobox li").Single(l => l.TextContent == "Özel").Click());
        filter = cut.Instance.GetActiveFilters(true).Single();
        Assert.Equal((2, DateTime.Today.ToString("yyyy-MM-dd"), DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")), (filter.FilterType, filter.FilterValue1, filter.FilterValue2));
    }

    [Fact]
    public void QuavinexDropdownBox_joins_texts_selects_all_and_inverts()
    {
        var raised = new List<IEnumerable<StokModel>>();
        // A standalone multi-select dropdown over the four stocks that records each value list it
        // raises.
        var cut = Render<QuavinexDropdownBox<StokModel>>(p => p
            .Add(x => x.ListBoxData, Data.Stoklar).Add(x => x.TextFieldName, "stok_adi")
            .Add(x => x.SelectionMode, ListBoxSelectionMode.Multiple).Add(x => x.ShowDropdownButton, true)
            .Add(x => x.ListboxValuesChangedE, v => raised.Add(v)));
        Act(() => cut.Find(".dxbl-dropdown-box > input").Click());
        Act(() => cut.FindAll("li")[0].Click());
        Act(() => cut.FindAll("li")[2].Click());
        // Selected texts are joined with commas in list order, and each click raised the callback
        // once.
        cut.WaitForAssertion(() => Assert.Equal("Vida M4,Pul M4", cut.Find("input").GetAttribute("value")));
        Assert.Equal(2, raised.Count);

        // A shift-click on the select-all button brings up the invert button clicked next, which
        // leaves the two stocks that were not picked.
        Act(() => cut.Find("button[title='Tümü Seç/Kaldır']").Click(new MouseEventArgs { ShiftKey = true }));
        Act(() => cut.FindAll("button").Single(b => b.TextContent == "Seçilenlerin Tersini Seç").Click());
        cut.WaitForAssertion(() => Assert.Equal("Somun M4,Civata M8", cut.Find("input").GetAttribute("value")));

        // A plain click on the same button selects all four, as the last raised list shows.
        Act(() => cut.Find("button[title='Tümü Seç/Kaldır']").Click());
        cut.WaitForAssertion(() => Assert.Equal(4, raised.Last().Count()));
    }

    [Fact]
    public void FilterComponent_chip_of_an_upper_bound_reads_less_or_equal()
    {
        // Inside GridViewTemplate the applied filter shows as a chip, and an upper bound alone
        // reads '<= 5'.
        var cut = Render<GridViewTemplate>(p => p.Add(x => x.Filters, Range("fiyat", InputGroupType.Double)));
        Act(() => cut.Find("input[placeholder=Max]").Input("5"));
        Act(() => cut.FindAll("button").Single(b => b.TextContent == "Filtreleri Uygula").Click());

        cut.WaitForAssertion(() => Assert.Equal("<= 5", cut.Find("span[style*=ellipsis]").TextContent));
    }
}
