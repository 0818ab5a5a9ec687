/*
 * bUnit tests for the select-box family: QuavinexSelectBox and its input, the page-backed select
 * boxes, the modern dropdown boxes and the server grid data source. All of them run against the
 * four StokModel records that ExampleData seeds, so ids 2, 3 and 4 map to STK002/Somun M4,
 * STK003/Pul M4 and Civata M8. The tests type codes, press keys, open the list or picker page,
 * click grid rows and footer buttons. They then check the values, callbacks and display text the
 * components push back out. Dialogs render asynchronously, so clicks go through Press or follow a
 * WaitForAssertion.
 */
using System.Text;
using AngleSharp.Dom;
using Bunit;
using Client.Components.Example.Components.Pages;
using Client.Components.Example.Data;
using Client.Components.General;
using Client.Components.General.Y_Grid;
using Client.Components.InputGroups;
using Client.Components.Models;
using Client.Components.Utilities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Client.Components.Tests;

public class SelectBoxTests : ExampleContext
{
    /// <summary>
    /// Press keeps looking until the button at position index among those whose trimmed text equals
    /// the caption exists, then clicks it inside Act. For example, index 1 picks the second Seç
    /// button.
    /// </summary>
    void Press<T>(IRenderedComponent<T> cut, string text, int index = 0) where T : IComponent
    {
        IElement button = null;
        // ElementAt throws while too few matches exist, and that exception is what makes
        // WaitForAssertion retry until the dialog has rendered.
        cut.WaitForAssertion(() => button = cut.FindAll("button").Where(b => b.TextContent.Trim() == text).ElementAt(index));
        Act(() => button.Click());
    }

    [Fact]
    public async Task QuavinexSelectBox_resolves_a_typed_code_on_Enter_after_a_cancelled_selecting()
    {
        var log = new List<string>();
        // The first Selecting call is vetoed, so typing STK002 must not change the value. Clearing
        // cancel afterwards lets Enter retry the same candidate.
        bool cancel = true;
        var cut = Render<QuavinexSelectBox<StokModel>>(p => p
            .Add(x => x.Selecting, e => { log.Add("selecting " + e.Model.stok_kodu); e.Cancel = cancel; })
            .Add(x => x.ValueChanged, v => log.Add("value " + v))
            .Add(x => x.Selected, m => log.Add("selected " + m.stok_adi)));

        Act(() => cut.Find("input").Change("STK002"));
        // Only Selecting was logged: the cancel stopped both ValueChanged and Selected.
        Assert.Equal(["selecting STK002"], log);

        cancel = false;
        // Enter resolves the code still in the input without retyping it, which is why the log
        // shows selecting STK002 a second time.
        await cut.InvokeAsync(() => cut.Instance.KeyUpQuavinexSelectBoxComp(new KeyboardEventArgs { Key = "Enter" }));

        // The order is Selecting, then ValueChanged with id 2, then Selected; the resolved name
        // then replaces the typed code in the input.
        Assert.Equal(["selecting STK002", "selecting STK002", "value 2", "selected Somun M4"], log);
        Assert.Equal("Somun M4", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void QuavinexSelectBoxInput_OK_commits_the_row_picked_in_the_list()
    {
        int? value = null;
        var cut = Render<QUAVINEXSelectBoxInput<StokModel>>(p => p.Add(x => x.ValueChanged, v => value = v));

        // F3 in the input opens the list dialog, whose grid shows the four seeded records.
        Act(() => cut.Find("input").KeyDown("F3"));
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("tr.dxbl-grid-row").Count));
        // Row index 2 is the third record, id 3; after Tamam commits it, the input shows Pul M4.
        Act(() => cut.FindAll("tr.dxbl-grid-row")[2].Click());
        Press(cut, "Tamam");

        cut.WaitForAssertion(() => Assert.Equal(3, value));
        Assert.Equal("Pul M4", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void QuavinexSelectBox_multiple_OK_commits_the_ticked_rows()
    {
        List<int> picked = null;
        int? first = null;
        // With ids 1 and 3 ticked at the start, two checkboxes must be checked. Ticking checkbox
        // index 1, id 2, and confirming yields 1, 2, 3.
        var cut = Render<QuavinexSelectBox<StokModel>>(p => p.Add(x => x.IsMultipleSelect, true).Add(x => x.MultipleValues, [1, 3])
            .Add(x => x.MultipleSelected, l => picked = l.Select(m => m.stok_id).ToList()).Add(x => x.Selected, m => first = m?.stok_id));

        Act(() => cut.Find("button").Click());
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("input[type=checkbox]:checked").Count));
        Act(() => cut.FindAll("input[type=checkbox]")[1].Change(true));
        Press(cut, "Tamam");

        // The ids are sorted before comparing, so the assertions do not depend on the order the
        // component returns them in.
        cut.WaitForAssertion(() => Assert.Equal([1, 2, 3], cut.Instance.MultipleValues.Order()));
        // Three picked records fill the model's multiple-selection format, which gives this count
        // text in the input.
        Assert.Equal("3 stok seçildi", cut.Find("input").GetAttribute("value"));
        Assert.Equal([1, 2, 3], picked.Order());
        // Selected is also raised in multiple mode, with a non-null model.
        Assert.NotNull(first);
        // No Tamam button remains, so the dialog closed after confirming.
        Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent == "Tamam");
    }

    [Fact]
    public async Task QuavinexSelectBox_SelectFromList_returns_after_OK_or_a_close()
    {
        var wait = TimeSpan.FromSeconds(5);
        var single = Render<QuavinexSelectBox<StokModel>>();
        var multiple = Render<QuavinexSelectBox<StokModel>>(p => p.Add(x => x.IsMultipleSelect, true).Add(x => x.MultipleValues, [1]));

        // SelectFromList completes only when the dialog ends, so it is started without being
        // awaited. The test drives the dialog, then awaits with a five-second limit so that a hang
        // fails the test instead of blocking it.
        var picked = single.InvokeAsync(() => single.Instance.SelectFromList());
        single.WaitForAssertion(() => Assert.Equal(4, single.FindAll("tr.dxbl-grid-row").Count));
        Act(() => single.FindAll("tr.dxbl-grid-row")[2].Click());
        Press(single, "Tamam");
        Assert.Equal("Pul M4", (await picked.WaitAsync(wait)).stok_adi);

        var closed = single.InvokeAsync(() => single.Instance.SelectFromList());
        single.WaitForElement(".btn-close");
        Act(() => single.Find(".btn-close").Click());
        // Closing with the close button returns the record already selected, Pul M4 from the
        // previous pick, rather than null.
        Assert.Equal("Pul M4", (await closed.WaitAsync(wait)).stok_adi);

        var ticked = multiple.InvokeAsync(() => multiple.Instance.MultipleSelectFromList());
        multiple.WaitForAssertion(() => Assert.Single(multiple.FindAll("input[type=checkbox]:checked")));
        // Checkbox index 3 is the fourth record. With id 1 already ticked, the task yields ids 1
        // and 4.
        Act(() => multiple.FindAll("input[type=checkbox]")[3].Change(true));
        Press(multiple, "Tamam");
        Assert.Equal([1, 4], (await ticked.WaitAsync(wait)).Select(m => m.stok_id).Order());
    }

    [Fact]
    public void QuavinexSelectBox_cancel_leaves_the_hosts_list_whole()
    {
        var cut = Render<QuavinexSelectBox<StokModel>>();

        Act(() => cut.Find("button").Click());
        Press(cut, "İptal");

        cut.WaitForAssertion(() => Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent == "İptal"));
        // Cancelling must not remove anything from the shared ExampleData list; all four stock
        // records remain.
        Assert.Equal(4, Services.GetRequiredService<ExampleData>().Stoklar.Count);
    }

    [Fact]
    public void QuavinexPageSelectBox_shows_the_loaded_record_and_resolves_codes_in_grid_mode()
    {
        var selected = new List<StokModel>();
        // Value 3 is resolved and shown by name on the first render, and changing it to 4 on a
        // re-render resolves again.
        var cut = Render<QuavinexPageSelectBox<StokModel, StokSecimPage>>(p => p
            .Add(x => x.Value, 3).Add(x => x.Selected, m => selected.Add(m)));
        Assert.Equal("Pul M4", cut.Find("input").GetAttribute("value"));

        cut.Render(p => p.Add(x => x.Value, 4));
        Assert.Equal("Civata M8", cut.Find("input").GetAttribute("value"));

        var grid = Render<QuavinexPageSelectBox<StokModel, StokSecimPage>>(p => p
            .Add(x => x.InGrid, true).Add(x => x.Selected, m => selected.Add(m)));
        // In grid mode a typed code is resolved at once: STK002 sets Value to 2 and raises
        // Selected.
        Act(() => grid.Find("input").Change("STK002"));

        Assert.Equal(2, grid.Instance.Value);
        // Both components share the selected list. It gets 3 from the initial Value, 4 from the
        // re-render and 2 from the typed code, so Value set from outside also raises Selected.
        Assert.Equal([3, 4, 2], selected.Select(m => m.stok_id));
    }

    [Fact]
    public async Task QuavinexPageSelectBox_hands_typed_codes_and_page_lists_to_the_parent()
    {
        var values = new List<int?>();
        var grid = Render<QuavinexPageSelectBox<StokModel, StokSecimPage>>(p => p
            .Add(x => x.InGrid, true).Add(x => x.ValueChanged, v => values.Add(v)));
        Act(() => grid.Find("input").Change("STK003"));
        Assert.Equal([3], values);

        // Opening the picker through the button is expected to add exactly one callback here.
        // Invoking it with a pick plays the page's part in returning records.
        var functions = new List<Func<object, Task>>();
        List<int> parents = [1];
        var data = Services.GetRequiredService<ExampleData>();
        var multiple = Render<QuavinexPageSelectBox<StokModel, StokSecimPage>>(p => p
            .Add(x => x.IsMultipleSelect, true).Add(x => x.MultipleValues, parents).Add(x => x.PageFunctions, functions));
        Act(() => multiple.Find("button").Click());
        // Stoklar[1] and Stoklar[3] are ids 2 and 4; handing them back replaces the selection and
        // drops the initial id 1.
        await multiple.InvokeAsync(() => functions.Single()(new List<StokModel> { data.Stoklar[1], data.Stoklar[3] }));

        // parents is the very list passed as MultipleValues, so for it to read 2, 4 the component
        // must have changed that list in place.
        Assert.Equal([2, 4], parents);
        Assert.Equal("2 stok seçildi", multiple.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task QuavinexPageSelectBox_picked_item_goes_through_Selecting_and_sets_the_value()
    {
        var functions = new List<Func<object, Task>>();
        var models = new List<StokModel>();
        var values = new List<int?>();
        // The first pick passes Selecting and sets the value to 2. The second is vetoed, so
        // Selecting still sees record 4 but ValueChanged is not raised again.
        bool cancel = false;
        var data = Services.GetRequiredService<ExampleData>();
        var cut = Render<QuavinexPageSelectBox<StokModel, StokSecimPage>>(p => p
            .Add(x => x.PageFunctions, functions)
            .Add(x => x.Selecting, e => { models.Add(e?.Model); e.Cancel = cancel; })
            .Add(x => x.ValueChanged, v => values.Add(v)));

        Act(() => cut.Find("button").Click());
        await cut.InvokeAsync(() => functions.Single()(data.Stoklar[1]));
        cancel = true;
        await cut.InvokeAsync(() => functions.Single()(data.Stoklar[3]));

        Assert.Equal([2, 4], models.Select(m => m?.stok_id));
        Assert.Equal([2], values);
    }

    [Fact]
    public async Task QuavinexModernSelectBoxInput_filters_as_you_type_resolves_codes_on_Enter_and_clears()
    {
        var log = new List<string>();
        var cut = Render<QuavinexModernSelectBoxInput<StokModel>>(p => p
            .Add(x => x.ValueChanged, v => log.Add("value " + v))
            .Add(x => x.DisplayTextChanged, t => log.Add("text " + t))
            .Add(x => x.KodChanged, k => log.Add("kod " + k)));
        // Box finds the text input inside the element whose id begins with selectbox_.
        IElement Box() => cut.Find("[id^=selectbox_] input");

        // Typing filters the dropdown grid down to the single matching row; the three-second
        // timeout gives the asynchronous filtering time to finish.
        Act(() => Box().Input("somun"));
        cut.WaitForAssertion(() => Assert.Contains("Somun M4", Assert.Single(cut.FindAll("tr.dxbl-grid-row")).TextContent), TimeSpan.FromSeconds(3));
        // Escape closes the dropdown, so no grid rows remain.
        await cut.InvokeAsync(() => Box().KeyUpAsync(new KeyboardEventArgs { Key = "Escape" }));
        Assert.Empty(cut.FindAll("tr.dxbl-grid-row"));

        await Box().InputAsync("stk003");
        await Box().KeyUpAsync(new KeyboardEventArgs { Key = "Enter" });
        // The lowercase stk003 still resolves to STK003. The three callbacks fire in value, text,
        // kod order.
        cut.WaitForAssertion(() => Assert.Equal(["value 3", "text Pul M4", "kod STK003"], log));

        await cut.InvokeAsync(cut.Instance.Clear);
        // Clear raises ValueChanged with null, which the string concatenation turns into the
        // prefix followed by nothing.
        Assert.Equal("value ", log[3]);
    }

    [Fact]
    public async Task ModernPageSelectBox_ekle_opens_the_picker_page_and_takes_its_pick()
    {
        var layout = Render<TabPageLayout>(p => p.Add(x => x.SaveAndLoadPages, false));
        // The page is opened through the TabLayoutManager service, so the layout rendered above
        // has to be the one the manager hands back.
        await layout.InvokeAsync(() => Services.GetRequiredService<TabLayoutManager>().GetTabLayout().OpenPage<StokListePage>());
        IElement Box() => layout.Find("[id^=selectbox_] input");

        layout.WaitForElement("[id^=selectbox_] button");
        Act(() => layout.Find("[id^=selectbox_] button").Click());
        // Ekle opens the picker page from the dropdown, and the second Seç button is expected to
        // pick Somun M4.
        Press(layout, "Ekle");
        Press(layout, "Seç", 1);

        layout.WaitForAssertion(() => Assert.Equal("Somun M4", Box().GetAttribute("value")));
        // No Seç button remains, so the picker page closed after the pick.
        Assert.DoesNotContain(layout.FindAll("button"), b => b.TextContent == "Seç");
    }

    [Fact]
    public void ModernPageSelectBoxInput_1_maps_the_grid_row_to_the_model_by_identity()
    {
        StokModel item = null;
        var cut = Render<QUAVINEXModernPageSelectBoxInput_1<StokModel, StokModel, StokSecimPage>>(p => p
            .Add(x => x.CustomDataSource, () => [new() { stok_id = 4, stok_kodu = "X4" }])
            .Add(x => x.SelectedItemChanged, m => item = m));

        Act(() => cut.Find("[id^=selectbox_] button").Click());
        cut.WaitForElement("tr.dxbl-grid-row");
        Act(() => cut.Find("tr.dxbl-grid-row").Click());
        Press(cut, "Tamam");

        cut.WaitForAssertion(() => Assert.Equal("Civata M8", item?.stok_adi));
        Assert.Equal("Civata M8", cut.Find("[id^=selectbox_] input").GetAttribute("value"));
    }

    [Fact]
    public void ModernPageSelectBox_1_multiple_OK_commits_the_ticked_grid_rows()
    {
        List<int> values = null;
        var cut = Render<ModernPageSelectBox_1<StokModel, StokModel, StokSecimPage>>(p => p.Add(x => x.IsMultipleSelect, true)
            .Add(x => x.SelectedValuesChanged, v => values = v));

        Act(() => cut.Find("[id^=selectbox_] button").Click());
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("tr.dxbl-grid-row").Count));
        // Checkbox indexes 1 and 3 tick the second and fourth rows, ids 2 and 4.
        Act(() => cut.FindAll("tr.dxbl-grid-row input[type=checkbox]")[1].Change(true));
        Act(() => cut.FindAll("tr.dxbl-grid-row input[type=checkbox]")[3].Change(true));
        Press(cut, "Tamam");

        cut.WaitForAssertion(() => Assert.Equal([2, 4], values));
        Assert.Equal("2 öğe seçildi", cut.Find("[id^=selectbox_] input").GetAttribute("value"));
    }

    [Fact]
    public async Task ModernPageSelectBox_1_Shift_arrow_on_an_empty_grid_selects_nothing()
    {
        var cut = Render<ModernPageSelectBox_1<StokModel, StokModel, StokSecimPage>>(p => p.Add(x => x.IsMultipleSelect, true)
            .Add(x => x.CustomDataSource, () => []));

        Act(() => cut.Find("[id^=selectbox_] button").Click());
        // Shift with ArrowDown on an empty grid has to complete without error and leave the grid
        // empty.
        await cut.InvokeAsync(() => cut.Find("[id^=selectbox_] input").KeyUpAsync(new KeyboardEventArgs { Key = "ArrowDown", ShiftKey = true }));

        Assert.Empty(cut.FindAll("tr.dxbl-grid-row"));
    }

    [Fact]
    public async Task OpenAsync_completes_with_null_when_the_dropdown_closes_without_a_pick()
    {
        var wait = TimeSpan.FromSeconds(5);
        var modern = Render<ModernSelectBox<StokModel>>();
        // Selecting always cancels here, so even a confirmed row must end as null.
        var page = Render<ModernPageSelectBox<StokModel, StokSecimPage>>(p => p.Add(x => x.Selecting, e => e.Cancel = true));
        var page1 = Render<ModernPageSelectBox_1<StokModel, StokModel, StokSecimPage>>();
        var readOnly = Render<ModernSelectBox<StokModel>>(p => p.Add(x => x.IsReadOnly, true));

        // Each OpenAsync completes only when its dropdown closes, so it is started first and
        // awaited after the interaction.
        var escaped = modern.InvokeAsync(() => modern.Instance.OpenAsync());
        modern.WaitForAssertion(() => Assert.Equal(4, modern.FindAll("tr.dxbl-grid-row").Count));
        await modern.InvokeAsync(() => modern.Find("[id^=selectbox_] input").KeyUpAsync(new KeyboardEventArgs { Key = "Escape" }));
        Assert.Null(await escaped.WaitAsync(wait));

        var vetoed = page.InvokeAsync(() => page.Instance.OpenAsync());
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("tr.dxbl-grid-row").Count));
        Act(() => page.FindAll("tr.dxbl-grid-row")[1].Click());
        Press(page, "Tamam");
        Assert.Null(await vetoed.WaitAsync(wait));
        Assert.False(page.Instance.SelectedItemChanged.HasDelegate);

        var empty = page1.InvokeAsync(() => page1.Instance.OpenAsync());
        page1.WaitForAssertion(() => Assert.Equal(4, page1.FindAll("tr.dxbl-grid-row").Count));
        // Pressing Tamam without clicking any row commits nothing, so the task yields null.
        Press(page1, "Tamam");
        Assert.Null(await empty.WaitAsync(wait));

        // A read-only box completes its open task with null without any interaction.
        Assert.Null(await readOnly.InvokeAsync(() => readOnly.Instance.OpenAsync()).WaitAsync(wait));
    }

    [Fact]
    public void Modern_select_boxes_empty_for_a_Value_with_no_record()
    {
        var modern = Render<ModernSelectBox<StokModel>>(p => p.Add(x => x.Value, 2));
        var page = Render<ModernPageSelectBox<StokModel, StokSecimPage>>(p => p.Add(x => x.Value, 3));
        var page1 = Render<ModernPageSelectBox_1<StokModel, StokModel, StokSecimPage>>(p => p.Add(x => x.Value, 4));
        Assert.Equal("Somun M4", modern.Find("[id^=selectbox_] input").GetAttribute("value"));

        // Id 99 matches no record, so each box must clear its text instead of keeping the previous
        // name.
        modern.Render(p => p.Add(x => x.Value, 99));
        page.Render(p => p.Add(x => x.Value, 99));
        page1.Render(p => p.Add(x => x.Value, 99));

        // A missing value attribute counts as empty, which is why the null falls back to an empty
        // string.
        Assert.All(new IRenderedComponent<IComponent>[] { modern, page, page1 }, c => Assert.Empty(c.Find("[id^=selectbox_] input").GetAttribute("value") ?? ""));
    }

    [Fact]
    public void QuavinexSelectBoxGridDataSource_fills_the_dropdown_grid_from_the_server()
    {
        // The loader ignores its arguments and always returns the same JSON page of two records
        // with totalCount 2, so the grid can show only these remote rows.
        var source = new QuavinexSelectBoxGridDataSource<StokModel>((_, _) => Task.FromResult<Stream>(new MemoryStream(Encoding.UTF8.GetBytes(
            """{"data":[{"stok_id":7,"stok_kodu":"S7","stok_adi":"Uzak Vida"},{"stok_id":8,"stok_kodu":"S8","stok_adi":"Uzak Somun"}],"totalCount":2}"""))),
            new Uri("http://localhost/api/stok"));
        var cut = Render<ModernSelectBox<StokModel>>(p => p.Add(x => x.DevExtremeDataSource, source));

        Act(() => cut.Find("[id^=selectbox_] button").Click());

        // The names are read from the second cell of each row.
        cut.WaitForAssertion(() => Assert.Equal(["Uzak Vida", "Uzak Somun"], cut.FindAll("tr.dxbl-grid-row").Select(r => r.Children[1].TextContent)));
        // The data source keeps a reference to the select box that uses it.
        Assert.Same(cut.Instance, source.SelectBox);
    }

    [Fact]
    public void ModernSelectBoxGridColumns_show_localized_captions()
    {
        // The column factory reads its captions through the static ServiceProvider. It is set only
        // for this call and reset to null so the static does not carry this container into other
        // tests.
        ModernSelectBoxGridColumns.ServiceProvider = Services;
        var columns = ModernSelectBoxGridColumns.Stok();
        ModernSelectBoxGridColumns.ServiceProvider = null;
        var cut = Render<ModernSelectBox<StokModel>>(p => p.Add(x => x.GridColumns, columns));

        Act(() => cut.Find("[id^=selectbox_] button").Click());

        // Only the first four header captions are compared.
        cut.WaitForAssertion(() => Assert.Equal(["Stok Kodu", "Stok Adı", "Alternatif Adı", "Birim"], cut.FindAll("th").Select(h => h.TextContent.Trim()).Take(4)));
    }

    [Fact]
    public void Select_boxes_clear_the_value_when_the_typed_code_is_emptied()
    {
        var log = new List<string>();
        var box = Render<QuavinexSelectBox<StokModel>>(p => p.Add(x => x.Value, 2)
            .Add(x => x.ValueChanged, v => log.Add("value " + v)).Add(x => x.Selecting, e => log.Add("selecting " + e.Model)));
        // Emptying the typed code raises ValueChanged with null and then Selecting with a null
        // model; each null prints as nothing after its prefix.
        Act(() => box.Find("input").Change(""));
        Assert.Equal(["value ", "selecting "], log);

        List<int?> modernValues = [], pageValues = [];
        var modern = Render<ModernSelectBox<StokModel>>(p => p.Add(x => x.Value, 2).Add(x => x.ValueChanged, v => modernValues.Add(v)));
        var page = Render<ModernPageSelectBox<StokModel, StokSecimPage>>(p => p.Add(x => x.Value, 3).Add(x => x.ValueChanged, v => pageValues.Add(v)));
        Assert.Equal("Somun M4", modern.Find("[id^=selectbox_] input").GetAttribute("value"));
        Assert.Equal("Pul M4", page.Find("[id^=selectbox_] input").GetAttribute("value"));

        // The modern boxes react to input events rather than change events, and must report the
        // cleared value as null within three seconds.
        Act(() => modern.Find("[id^=selectbox_] input").Input(""));
        Act(() => page.Find("[id^=selectbox_] input").Input(""));

        modern.WaitForAssertion(() => Assert.Equal([null], modernValues), TimeSpan.FromSeconds(3));
        page.WaitForAssertion(() => Assert.Equal([null], pageValues), TimeSpan.FromSeconds(3));
    }
}
