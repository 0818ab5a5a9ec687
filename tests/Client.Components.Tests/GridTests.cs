/*
 * Covers the grid components: YGrid driven by GridColumnConfig lists from GridColumnsBuilder, the
 * GridPageBase host pattern, EditableGridView, and GridView with its template, context menus and
 * helpers. Each test takes a fresh list of the four example stocks from a new ExampleData, so
 * edits and deletions can be checked on the list itself. Columns builds a command column plus code
 * and name columns, with an optional sort on the code; RenderYGrid adds a config that shows the
 * command column and hides selection. Several tests sort descending or filter, so row actions are
 * checked against the row seen on screen, not its list index.
 */
using System.Globalization;
using System.IO.Compression;
using System.Net;
using Bunit;
using Client.Components.Example.Components.Pages;
using Client.Components.Example.Data;
using Client.Components.FilterComponent;
using Client.Components.General;
using Client.Components.General.Y_Grid;
using Client.Components.Grid;
using Client.Components.Models;
using Client.Components.Utilities;
using Client.Utilities;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using QUAVINEXModels.Models.Api;
using SortOrder = Client.Components.General.Y_Grid.GridColumnSortOrder;

namespace Client.Components.Tests;

public class GridTests : ExampleContext
{
    /// <summary>
    /// A new ExampleData per call, so changes to the list stay within one test.
    /// </summary>
    static List<StokModel> Stoklar() => new ExampleData().Stoklar;

    /// <summary>
    /// The command column comes first, so each row has the command cell before the code and name
    /// cells.
    /// </summary>
    static List<GridColumnConfig> Columns(SortOrder sort = SortOrder.None)
    {
        var builder = new GridColumnsBuilder();
        builder.AddCommandColumn("");
        builder.AddTextColumn("Stok Kodu", "stok_kodu").SortOrder(sort);
        builder.AddTextColumn("Stok Adı", "stok_adi");
        return builder.Build();
    }

    /// <summary>
    /// A single DxGridDataColumn over stok_kodu, shared by the GridView tests.
    /// </summary>
    static readonly RenderFragment KodColumn = b =>
    {
        b.OpenComponent<DxGridDataColumn>(0);
        b.AddAttribute(1, "FieldName", "stok_kodu");
        b.AddAttribute(2, "Caption", "Stok Kodu");
        b.CloseComponent();
    };

    /// <summary>
    /// more runs after the config, columns and data are set, so a test can add its own parameters
    /// and handlers.
    /// </summary>
    IRenderedComponent<YGrid<StokModel>> RenderYGrid(List<StokModel> rows, List<GridColumnConfig> columns, Action<ComponentParameterCollectionBuilder<YGrid<StokModel>>> more = null) =>
        Render<YGrid<StokModel>>(p => { p.Add(x => x.Config, new GridConfig { ShowCommandColumn = true, ShowSelectionColumn = false }).Add(x => x.Columns, columns).Add(x => x.DataSource, rows); more?.Invoke(p); });

    /// <summary>
    /// Clicks the delete button of the row at that on-screen position, found through its trash
    /// icon.
    /// </summary>
    static Task ClickTrash(IRenderedComponent<YGrid<StokModel>> cut, int row) => cut.FindAll("tr.dxbl-grid-row")[row].QuerySelector(".fa-trash-alt").ParentElement.ClickAsync(new());

    [Fact]
    public async Task YGrid_adds_edits_and_deletes_rows()
    {
        var rows = Stoklar().Take(2).ToList();
        GridRowDeleteEventArgs deleted = null;
        var cut = RenderYGrid(rows, Columns(), p => p.Add(x => x.RequiredFieldName, "stok_kodu").Add(x => x.RowDelete, e => deleted = e));
        Assert.Equal(2, cut.FindAll("tr.dxbl-grid-row").Count);
        Assert.Contains("Somun M4", cut.Markup);

        // The plus button opens an edit row for a new item, and the first save runs with its code
        // still empty.
        await cut.Find(".fa-plus").ParentElement.ClickAsync(new());
        await cut.InvokeAsync(cut.Instance.SaveChangesAsync);
        Assert.Equal(2, rows.Count); // stok_kodu is required
        // Input 0 of the edit row is the code box; with a code set, the save appends the new item
        // to the caller's list.
        await cut.FindAll("tr.dxbl-grid-edit-row input")[0].InputAsync("STK009");
        await cut.InvokeAsync(cut.Instance.SaveChangesAsync);
        Assert.Equal("STK009", rows[2].stok_kodu);

        // Row 0 is opened through the grid's API, and input 1 is its name box.
        await cut.InvokeAsync(() => cut.Instance.StartEditRowAsync(0));
        await cut.FindAll("tr.dxbl-grid-edit-row input")[1].InputAsync("Vida M5");
        await cut.InvokeAsync(cut.Instance.SaveChangesAsync);
        Assert.Equal(("STK001", "Vida M5"), (rows[0].stok_kodu, rows[0].stok_adi));

        // Deleting row 1 raises RowDelete with its item and removes it from the list; the grid
        // then shows two rows.
        await ClickTrash(cut, 1);
        Assert.Equal("STK002", ((StokModel)deleted.DataItem).stok_kodu);
        Assert.Equal(["STK001", "STK009"], rows.Select(r => r.stok_kodu));
        Assert.Equal(2, cut.FindAll("tr.dxbl-grid-row").Count);
    }

    [Fact]
    public async Task YGrid_edits_a_cell_clicked_by_the_user_and_saves_on_Enter()
    {
        var rows = Stoklar().Take(2).ToList();
        var cut = RenderYGrid(rows, Columns());
        await cut.FindAll("tr.dxbl-grid-row")[0].Children[2].ClickAsync(new()); // the stok_adi cell
        await cut.FindAll("tr.dxbl-grid-edit-row input")[1].InputAsync("Vida M5");
        // Enter in the editor saves and closes the edit row without an explicit SaveChangesAsync.
        await cut.FindAll("tr.dxbl-grid-edit-row input")[1].KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });
        Assert.Equal("Vida M5", rows[0].stok_adi);
        Assert.Empty(cut.FindAll("tr.dxbl-grid-edit-row"));
    }

    [Fact]
    public async Task YGrid_row_editor_keys_reach_their_own_column_and_row()
    {
        var rows = Stoklar();
        var pressed = new List<(string, string)>();
        var builder = new GridColumnsBuilder();
        builder.AddTextColumn("Stok Kodu", "stok_kodu").OnKeyDown((m, e) => pressed.Add(("stok_kodu", ((StokModel)m).stok_kodu)));
        builder.AddTextColumn("Stok Adı", "stok_adi").OnKeyDown((m, e) => pressed.Add(("stok_adi", ((StokModel)m).stok_kodu)));
        // EditRow mode; each column's OnKeyDown records its column name and the code of the row
        // item it receives.
        var cut = Render<YGrid<StokModel>>(p => p.Add(x => x.Config, new GridConfig { ShowSelectionColumn = false, EditMode = Client.Components.General.Y_Grid.GridEditMode.EditRow })
            .Add(x => x.Columns, builder.Build()).Add(x => x.DataSource, rows));

        await cut.InvokeAsync(() => cut.Instance.StartEditRowAsync(1));
        // A key in row 1's code editor reaches only the code column's handler, with row 1's item,
        // STK002.
        await cut.FindAll("tr.dxbl-grid-edit-row input")[0].KeyDownAsync(new KeyboardEventArgs { Key = "a" });
        Assert.Equal([("stok_kodu", "STK002")], pressed);

        await cut.InvokeAsync(cut.Instance.CancelEditAsync);
        // Outside editing, a key on a display row runs no editor handler, so the list keeps its
        // one entry.
        await cut.FindAll("tr.dxbl-grid-row")[0].KeyDownAsync(new KeyboardEventArgs { Key = "a" });
        Assert.Single(pressed);
    }

    [Fact]
    public void YGrid_combo_box_editor_shows_its_async_data_once_loaded_without_holding_the_render()
    {
        // The combo box's data task stays pending until after the edit has started.
        var data = new TaskCompletionSource<IEnumerable<object>>();
        var builder = new GridColumnsBuilder();
        builder.AddComboBoxColumn("Stok Adı", "stok_adi").DataSourceAsync(_ => data.Task);
        var cut = RenderYGrid(Stoklar(), builder.Build());

        // StartEditRowAsync runs off the test thread and must finish within five seconds while the
        // data is still pending; only afterwards is the data released.
        var edit = Task.Run(() => cut.InvokeAsync(() => cut.Instance.StartEditRowAsync(0)));
        bool drawn = edit.Wait(TimeSpan.FromSeconds(5));
        data.SetResult(["Vida M4", "Somun M4"]);

        Assert.True(drawn);
        // Once the data arrives, the combo box shows row 0's name.
        cut.WaitForAssertion(() => Assert.Equal("Vida M4", cut.Find("tr.dxbl-grid-edit-row .dxbl-combobox input").GetAttribute("value")));
    }

    [Fact]
    public void GridColumnsBuilder_sorts_by_Order_and_the_modifiers_reach_the_grid()
    {
        var builder = new GridColumnsBuilder();
        // The third argument is the column's order; Build sorts by it, so this column ends up
        // last.
        builder.AddTextColumn("Stok Adı", "stok_adi", 3).Width(200).ReadOnly();
        // The 'ONDALIK' type gives a Double editor, as the assertion below shows.
        builder.Grid_Kolon_Ekle("ONDALIK", 2, "Fiyat", "fiyat");
        // The custom value provider replaces the cell text, so STK001 shows as 'STK001!'.
        builder.AddTextColumn("Kod", "stok_kodu", 1).SetCustomValueProvider(s => ((StokModel)s).stok_kodu + "!");
        var columns = builder.Build();
        // After sorting, index 1 is the Fiyat column and index 2 the read-only name column.
        Assert.Equal((GridEditorType.Double, true), (columns[1].EditorType, columns[2].EditorReadOnly));

        var cut = Render<YGrid<StokModel>>(p => p.Add(x => x.Config, new GridConfig { ShowSelectionColumn = false }).Add(x => x.Columns, columns).Add(x => x.DataSource, Stoklar()));

        var headers = cut.FindAll("thead tr:first-child th");
        Assert.Equal(["Kod", "Fiyat", "Stok Adı"], headers.Select(h => h.TextContent.Trim()));
        // Width(200) reaches the header cell's inline style.
        Assert.Contains("width:200px", headers[2].GetAttribute("style"));
        Assert.Equal("STK001!", cut.Find("tr.dxbl-grid-row td").TextContent.Trim());
    }

    [Fact]
    public void Grid_Kolon_Ekle_reads_lower_case_editor_types_under_the_Turkish_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        // tr-TR upper-cases 'i' to a dotted capital, which is the case these lower-case type names
        // check.
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        try
        {
            var builder = new GridColumnsBuilder();
            builder.Grid_Kolon_Ekle("integer", 1, "Adet", "stok_id");
            builder.Grid_Kolon_Ekle("tarih", 2, "Tarih", "tarih");
            Assert.Equal([GridEditorType.Integer, GridEditorType.Date], builder.Build().Select(c => c.EditorType));
        }
        finally
        {
            // CurrentCulture is set per thread and restored so later tests run under the original
            // culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>The host's page: a YGrid over the base's DataSource, Config and Columns.</summary>
    public class StokGridPage : GridPageBase<StokModel>
    {
        /// <summary>
        /// Rows become DataSource when the page initializes, and Sort reaches the code column
        /// through DefineColumns.
        /// </summary>
        [Parameter] public List<StokModel> Rows { get; set; }
        [Parameter] public SortOrder Sort { get; set; }
        /// <summary>
        /// These members expose the base's protected list and row helpers so the tests can call and
        /// inspect them.
        /// </summary>
        public List<StokModel> Deleted => DeletedItems;
        public Task Add() => Grid_AddRow();
        public Task Delete(int visibleIndex) => Grid_DeleteRow(visibleIndex);
        protected override List<GridColumnConfig> DefineColumns() => GridTests.Columns(Sort);
        protected override void OnInitialized() => DataSource = Rows;

        /// <summary>
        /// Renders a single YGrid from the base's GridConfig, Columns and DataSource and captures
        /// it into GridRef.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder b)
        {
            b.OpenComponent<YGrid<StokModel>>(0);
            b.AddComponentParameter(1, "Config", GridConfig);
            b.AddComponentParameter(2, "Columns", Columns);
            b.AddComponentParameter(3, "DataSource", DataSource);
            b.AddComponentReferenceCapture(4, r => GridRef = (YGrid<StokModel>)r);
            b.CloseComponent();
        }
    }

    [Fact]
    public async Task GridPageBase_adds_rows_and_moves_deleted_ones_to_DeletedItems()
    {
        var rows = Stoklar();
        var page = Render<StokGridPage>(p => p.Add(x => x.Rows, rows));

        // Grid_AddRow makes a fifth row appear on screen.
        await page.InvokeAsync(page.Instance.Add);
        Assert.Equal(5, page.FindAll("tr.dxbl-grid-row").Count);

        // Grid_DeleteRow moves the item at visible index 1 into DeletedItems and out of the
        // caller's list; the grid shows four rows after the add.
        await page.InvokeAsync(() => page.Instance.Delete(1));
        Assert.Equal("STK002", Assert.Single(page.Instance.Deleted).stok_kodu);
        Assert.DoesNotContain(page.Instance.Deleted[0], rows);
        Assert.Equal(4, page.FindAll("tr.dxbl-grid-row").Count);
    }

    [Fact]
    public async Task YGrid_and_GridPageBase_act_on_the_visible_rows_item_when_sorted()
    {
        var rows = Stoklar();
        rows.Add(new StokModel { stok_id = 9, stok_kodu = "STK999" }); // no price: invalid, first when sorted descending
        GridRowDeleteEventArgs deleted = null;
        // IsValidRow rejects rows without a positive price, and the descending sort on code puts
        // STK999 at visible index 0.
        var cut = RenderYGrid(rows, Columns(SortOrder.Descending), p => p.Add(x => x.IsValidRow, s => s.fiyat > 0).Add(x => x.RowDelete, e => deleted = e));

        await cut.Find(".fa-plus").ParentElement.ClickAsync(new()); // the invalid last row is edited first
        // The edit context's model shows which item was opened.
        Assert.Equal("STK999", ((StokModel)cut.Instance.GetEditContext().Model).stok_kodu);
        await cut.InvokeAsync(cut.Instance.CancelEditAsync);

        // Deleting visible row 0 removes STK999 even though it is last in the list.
        await ClickTrash(cut, 0);
        Assert.Equal("STK999", ((StokModel)deleted.DataItem).stok_kodu);
        Assert.Equal(["STK001", "STK002", "STK003", "STK004"], rows.Select(r => r.stok_kodu));

        // A page over the remaining four rows, sorted descending, so visible row 0 is STK004.
        var page = Render<StokGridPage>(p => p.Add(x => x.Rows, rows).Add(x => x.Sort, SortOrder.Descending));
        await page.InvokeAsync(() => page.Instance.Delete(0));
        Assert.Equal("STK004", Assert.Single(page.Instance.Deleted).stok_kodu);
        Assert.Equal(["STK001", "STK002", "STK003"], rows.Select(r => r.stok_kodu));
    }

    [Fact]
    public void EditableGridView_turns_a_focused_cell_into_the_editor_of_its_type()
    {
        var rows = Stoklar();
        // Three plain data columns; only stok_adi gets a custom edit template.
        var cut = Render<EditableGridView>(p => p.Add(x => x.Data, rows)
            .Add(x => x.Columns, b =>
            {
                foreach (var field in new[] { "stok_kodu", "stok_adi", "fiyat" })
                {
                    b.OpenComponent<DxGridDataColumn>(0);
                    b.AddAttribute(1, "FieldName", field);
                    b.CloseComponent();
                }
            })
            .Add(x => x.EditCellEditTemplate, b =>
            {
                b.OpenComponent<GridColumnEditCellEdit>(0);
                b.AddAttribute(1, "FieldName", "stok_adi");
                b.AddAttribute(2, "ChildContent", (RenderFragment<object>)(s => c => c.AddMarkupContent(0, $"<b class=\"custom\">{((StokModel)s).stok_adi}</b>")));
                b.CloseComponent();
            }));
        // Focusing a cell's tabindex span is what turns that cell into an editor.
        void Focus(int cell) => Act(() => cut.FindAll("tr.dxbl-grid-row")[0].QuerySelectorAll("td")[cell].QuerySelector("span[tabindex]").Focus());

        Focus(0);
        // A string field gets a text editor whose change writes straight into the row object.
        Act(() => cut.Find(".dxbl-text-edit input").Change("STK100"));
        Assert.Equal("STK100", rows[0].stok_kodu);
        Focus(2);
        // fiyat gets a masked numeric editor rather than a text editor, and typing '7' sets the
        // price to 7.
        Assert.Empty(cut.FindAll(".dxbl-text-edit"));
        Act(() => cut.Find(".dxbl-masked-input input").Input("7"));
        Assert.Equal(7, rows[0].fiyat);
        Focus(1);
        // The custom template is rendered instead of the default editor and receives the row item.
        Assert.Equal("Vida M4", cut.Find("b.custom").TextContent);
    }

    /// <summary>
    /// A row type with a bool field, used to focus a cell whose type has no editor.
    /// </summary>
    public class AktifSatir
    {
        public string kod { get; set; }
        public bool aktif { get; set; }
    }

    [Fact]
    public void EditableGridView_keeps_showing_a_focused_cell_whose_type_has_no_editor()
    {
        var cut = Render<EditableGridView>(p => p.Add(x => x.Data, new List<AktifSatir> { new() { kod = "A1", aktif = true } })
            .Add(x => x.Columns, b =>
            {
                b.OpenComponent<DxGridDataColumn>(0);
                b.AddAttribute(1, "FieldName", "aktif");
                b.CloseComponent();
            }));

        // Focusing the bool cell must leave its display text 'True' in place.
        Act(() => cut.Find("tr.dxbl-grid-row td span[tabindex]").Focus());

        Assert.Equal("True", cut.Find("tr.dxbl-grid-row td").TextContent.Trim());
    }

    /// <summary>
    /// Wraps an existing GridView and shows the footer text, which carries the record count.
    /// </summary>
    IRenderedComponent<GridViewTemplate> RenderTemplate(GridView grid, Action<ComponentParameterCollectionBuilder<GridViewTemplate>> more = null) =>
        Render<GridViewTemplate>(p => { p.Add(x => x.grid, grid).Add(x => x.ShowFooterText, true); more?.Invoke(p); });

    [Fact]
    public void GridViewTemplate_shows_filter_chips_the_count_and_the_column_menu()
    {
        var grid = Render<GridView>(p => p.Add(x => x.Data, Stoklar()).Add(x => x.Columns, KodColumn));
        int applied = 0;
        var cut = RenderTemplate(grid.Instance, p => p.Add(x => x.FilterApply, () => applied++).Add(x => x.Filters, b =>
        {
            b.OpenComponent<CustomRangeFilterComponent<StokModel>>(0);
            b.AddAttribute(1, "Name", "fiyat");
            b.AddAttribute(2, "Caption", "Fiyat");
            // StartValue '1' gives the range an initial lower bound, shown as a '>= 1' chip next
            // to the caption.
            b.AddAttribute(3, "StartValue", "1");
            b.AddAttribute(4, "InputType", InputGroupType.Double);
            b.CloseComponent();
        }));

        // The footer counts the grid's four rows.
        Assert.Contains("4 kayıt bulundu", cut.Markup);
        cut.WaitForAssertion(() => Assert.Contains(">= 1", cut.Find("button.border-0").ParentElement.TextContent));
        Assert.Contains("Fiyat", cut.Find("button.border-0").ParentElement.ParentElement.TextContent);
        int before = applied;
        // The chip's remove button clears the filter and raises FilterApply once more.
        Act(() => cut.Find("button.border-0").Click());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("button.border-0")));
        Assert.Equal(before + 1, applied);
        Assert.Empty(cut.Instance.GetFilters());

        // The settings button's id ends with '-btn-grid-settings-open'; it opens a context menu
        // listing the grid's columns.
        Act(() => cut.Find("button[id$='-btn-grid-settings-open']").Click());
        grid.WaitForAssertion(() => Assert.Contains("Stok Kodu", grid.Find(".dxbl-context-menu").TextContent));
    }

    [Fact]
    public async Task GridViewTemplate_apply_clears_the_YGrid_selection()
    {
        // A tab layout that does not save pages hosts StokListePage opened through
        // TabLayoutManager, giving a YGrid with its template.
        var layout = Render<TabPageLayout>(p => p.Add(x => x.SaveAndLoadPages, false));
        await layout.InvokeAsync(() => Services.GetRequiredService<TabLayoutManager>().GetTabLayout().OpenPage<StokListePage>());
        layout.WaitForElements("tr.dxbl-grid-row input[type=checkbox]");
        // Checking a row's box selects it, and the template then shows text containing 'seçilen'.
        Act(() => layout.FindAll("tr.dxbl-grid-row input[type=checkbox]")[0].Change(true));
        layout.WaitForElement("tr.dxbl-grid-row input[type=checkbox]:checked");

        Act(() => layout.FindAll("button").Single(b => b.TextContent == "Filtreleri Uygula").Click());

        layout.WaitForAssertion(() => Assert.DoesNotContain("seçilen", layout.Markup));
        Assert.Empty(layout.FindAll("tr.dxbl-grid-row input[type=checkbox]:checked"));
    }

    [Fact]
    public void GridViewTemplate_scripts_look_up_the_rendered_settings_button()
    {
        // Rendered without a grid, since only the scripts it runs are checked.
        var cut = RenderTemplate(null);
        var id = cut.Find("button.btn-icon").Id;
        List<string> scripts = null;
        // Three recorded eval calls mention '-btn-grid-', and each must look up the rendered
        // button by its id.
        Act(() => scripts = JSInterop.Invocations["eval"].Select(i => (string)i.Arguments[0]).Where(s => s.Contains("-btn-grid-")).ToList());
        Assert.Equal(3, scripts.Count);
        Assert.All(scripts, s => Assert.Contains($"getElementById('{id}')", s));
    }

    [Fact]
    public void GridDataDownloader_exports_a_list_as_xlsx_through_the_script()
    {
        // downloadFile is set up as a void call on the dx-grid.js module so the export can
        // complete and be recorded.
        var module = JSInterop.SetupModule("./_content/DevExpress.Blazor/dx-grid.js");
        module.SetupVoid("downloadFile").SetVoidResult();
        var cut = Render<GridDataDownloader>();

        // Not awaited; the module call is awaited for up to five seconds instead.
        cut.InvokeAsync(() => cut.Instance.Download(Stoklar(), SheetName: "Stok", FileName: "stok.xlsx"));

        cut.WaitForAssertion(() => module.VerifyInvoke("downloadFile"), TimeSpan.FromSeconds(5));
        var call = module.VerifyInvoke("downloadFile");
        var bytes = (byte[])call.Arguments[1];
        // The arguments are the file name and the bytes, and an xlsx file is a ZIP archive, so it
        // starts with 'PK'.
        Assert.Equal(("stok.xlsx", "PK"), (call.Arguments[0], System.Text.Encoding.ASCII.GetString(bytes, 0, 2)));
        using var zip = new ZipArchive(new MemoryStream(bytes));
        // One archive entry contains 'Civata M8', so the rows were written into the workbook.
        Assert.Contains(zip.Entries, e => new StreamReader(e.Open()).ReadToEnd().Contains("Civata M8"));
    }

    /// <summary>
    /// Answers each HTTP request with the given delegate instead of a server.
    /// </summary>
    class Handler(Func<HttpRequestMessage, Task<HttpResponseMessage>> send) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token) => send(request);
    }

    [Fact]
    public async Task GridHelper_posts_the_filters_as_camelCase_json_and_refuses_401()
    {
        var uri = new Uri("http://host/api/stok/grid?skip=0&take=10");
        (HttpMethod, string) sent = default;
        var client = new HttpClient(new Handler(async r =>
        {
            sent = (r.Method, await r.Content.ReadAsStringAsync());
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("{\"totalCount\":7,\"data\":[]}") };
        }));

        // Filters travel in a POST body; the response's totalCount becomes the second result, and
        // the body comes back as a stream.
        var (stream, total) = await GridHelper.ExecuteDataSourceHttpRequest(uri, default, client, [new Filtre { FilterName = "fiyat", FilterValue1 = "1", FilterType = 3 }], new GridView());

        Assert.Equal(HttpMethod.Post, sent.Item1);
        Assert.Contains("\"filterName\":\"fiyat\",\"filterValue1\":\"1\"", sent.Item2);
        Assert.Equal(7, total);
        Assert.Contains("\"totalCount\":7", new StreamReader(stream).ReadToEnd());
        var refused = new HttpClient(new Handler(_ => Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized))));
        // A 401 answer throws a plain Exception with message 'Yetkisiz'.
        var error = await Assert.ThrowsAsync<Exception>(() => GridHelper.ExecuteDataSourceHttpRequest(uri, default, refused, []));
        Assert.Equal("Yetkisiz", error.Message);
    }

    [Fact]
    public void GetSelectedDatas_gives_the_selection_else_the_focused_row_else_null()
    {
        var rows = Stoklar();
        var grid = Render<GridView>(p => p.Add(x => x.Data, rows).Add(x => x.Columns, KodColumn));
        // With no selection and no focused row the result is null, not an empty list.
        Assert.Null(grid.Instance.GetSelectedDatas<StokModel>());

        // Clicking row 1 focuses it, so the focused row's item is returned.
        Act(() => grid.FindAll("tr.dxbl-grid-row")[1].Click());
        Assert.Equal([rows[1]], grid.Instance.GetSelectedDatas<StokModel>());
        // Once row 2 is selected, the selection wins over the focused row 1.
        grid.InvokeAsync(() => grid.Instance.SelectRow(2));
        Assert.Equal([rows[2]], grid.Instance.GetSelectedDatas<StokModel>());
    }

    [Fact]
    public void AddCustomItem_hides_row_menu_items_the_user_may_not_use()
    {
        var manager = Services.GetRequiredService<PermissionManager>();
        bool added = false;
        var grid = Render<GridView>(p => p.Add(x => x.Data, Stoklar()).Add(x => x.Columns, KodColumn).Add(x => x.OnRowContextMenu, e =>
        {
            // Items carry a permission and the PermissionManager; the example user holds
            // 'stok.ekle' but not 'stok.onay', so only 'Ekle' is listed.
            e.AddCustomItem("Ekle", () => added = true, permission: "stok.ekle", manager: manager);
            e.AddCustomItem("Onayla", () => { }, permission: "stok.onay", manager: manager);
        }));

        grid.FindAll("tr.dxbl-grid-row")[0].ContextMenu();
        var items = grid.FindAll(".dxbl-context-menu button");
        Assert.Equal(["Ekle"], items.Select(b => b.TextContent.Trim()));
        Act(() => items[0].Click());
        Assert.True(added);
    }

    [Fact]
    public void row_context_menu_items_register_per_row_through_the_grid()
    {
        var grid = Render<GridView>(p => p.Add(x => x.Data, Stoklar()).Add(x => x.Columns, KodColumn).Add(x => x.ShowRowContextMenu, true));
        int clicked = 0;
        // The item is registered for row 1 of the grid through the cascading context.
        var host = Render<CascadingValue<RowContextMenuItemTemplateContext>>(p => p.Add(x => x.Value, new RowContextMenuItemTemplateContext(grid.Instance, 1))
            .AddChildContent<QuavinexRowContextMenuItem>(i => i.Add(x => x.Text, "Belgeyi Aç").Add(x => x.Click, () => clicked++)));

        // Row 1's menu shows the item and runs its Click; row 0 has no items, so no menu opens.
        grid.FindAll("tr.dxbl-grid-row")[1].ContextMenu();
        Act(() => grid.Find(".dxbl-context-menu button").Click());
        grid.FindAll("tr.dxbl-grid-row")[0].ContextMenu();
        Assert.Empty(grid.FindAll(".dxbl-context-menu"));

        // ContextMenuItemList renders the same item on its own, and clicking it runs Click a
        // second time.
        var list = Render<ContextMenuItemList>();
        var menu = Render(list.Instance.ReturnItems([host.FindComponent<QuavinexRowContextMenuItem>().Instance]));
        Assert.Equal("Belgeyi Aç", menu.Find("button.fs-6").TextContent.Trim());
        Act(() => menu.Find("button").Click());
        Assert.Equal(2, clicked);
    }

    [Fact]
    public void Row_context_menu_items_of_redrawn_rows_are_listed_once()
    {
        var rows = Stoklar();
        var grid = Render<GridView>(p => p.Add(x => x.Data, rows).Add(x => x.Columns, KodColumn).Add(x => x.ShowFilterRow, true));
        // Each cell's display template registers a menu item for its row, labelled with the cell
        // text.
        grid.Render(p => p.Add(x => x.DataColumnCellDisplayTemplate, context => b =>
        {
            b.OpenComponent<CascadingValue<RowContextMenuItemTemplateContext>>(0);
            b.AddAttribute(1, "Value", new RowContextMenuItemTemplateContext(grid.Instance, rows.IndexOf((StokModel)context.DataItem)));
            b.AddAttribute(2, "ChildContent", (RenderFragment)(c =>
            {
                c.OpenComponent<QuavinexRowContextMenuItem>(0);
                c.AddAttribute(1, "Text", "Aç " + context.DisplayText);
                c.CloseComponent();
            }));
            b.CloseComponent();
        }));

        // Filtering and then clearing redraws the rows, so their items register again; row 1's
        // menu must still list its single item.
        Act(() => grid.Find(".dxbl-grid-filter-row input").Input("STK001"));
        Act(() => grid.Find(".dxbl-grid-filter-row input").Input(""));
        grid.FindAll("tr.dxbl-grid-row")[1].ContextMenu();

        Assert.Equal(["Aç STK002"], grid.FindAll(".dxbl-context-menu button").Select(b => b.TextContent.Trim()));
    }

    [Fact]
    public void GridCommandColumnTemplate_link_raises_the_rows_double_click()
    {
        var builder = new GridColumnsBuilder();
        // The open-document column renders a hover link in each row.
        builder.AddOpenDocumentCommandColumn();
        builder.AddTextColumn("Stok Kodu", "stok_kodu");
        int index = -1;
        var cut = RenderYGrid(Stoklar(), builder.Build(), p => p.Add(x => x.RowDoubleClick, e => index = e.VisibleIndex));

        // The link on row 2 raises RowDoubleClick with visible index 2.
        Act(() => cut.FindAll("tr.dxbl-grid-row")[2].QuerySelector("a.show-on-row-hover").Click());

        Assert.Equal(2, index);
    }

    [Fact]
    public async Task GridViewTemplateStateService_rerenders_the_listeners_of_the_current_page()
    {
        var page = typeof(StokListePage);
        // The lambda captures page, so reassigning the variable later changes what the service
        // sees as the current page.
        Services.GetRequiredService<ComponentsHelper>().GetCurrentPage = () => page;
        var rows = Stoklar();
        var grid = Render<GridView>(p => p.Add(x => x.Data, rows).Add(x => x.Columns, KodColumn));
        var cut = RenderTemplate(grid.Instance);
        var state = Services.GetRequiredService<GridViewTemplateStateService>();
        // Adds a row, reloads the grid and then broadcasts a state change on the template's
        // dispatcher.
        async Task AddRowAndNotify()
        {
            rows.Add(new StokModel());
            await grid.InvokeAsync(grid.Instance.Reload);
            await cut.InvokeAsync(state.NotifyStateChanged);
        }

        await AddRowAndNotify();
        // While StokListePage is current, the template re-renders and counts five rows.
        cut.WaitForAssertion(() => Assert.Contains("5 kayıt bulundu", cut.Markup));
        // After the switch the notice is for another page, so the count stays at five despite a
        // sixth row.
        page = typeof(StokSecimPage);
        await AddRowAndNotify();
        Assert.Contains("5 kayıt bulundu", cut.Markup);
    }

    [Fact]
    public void GridRowClickEventArgsHelper_creates_args_for_the_given_row()
    {
        var grid = new GridView();
        // Builds click args for visible index 3 of a grid that was never rendered.
        var e = GridRowClickEventArgsHelper.Create(grid, 3, null, false, true, InputDevice.Keyboard);
        Assert.Equal((grid, 3), (e.Grid, e.VisibleIndex));
    }
}
