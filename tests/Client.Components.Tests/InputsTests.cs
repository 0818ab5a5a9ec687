/*
 * Renders each input wrapper component with bUnit, drives it through DOM events or direct
 * HandleKeyDown calls, and records every callback into local lists so the assertions check both
 * the values raised and their order. Rendering, services and the JS interop recorder come from the
 * ExampleContext base. Every test builds its own components and lists, so no state carries between
 * tests. The expected lists pin down the component contract: clamping, masks, shortcut filtering,
 * display formatting and the order in which ValueChanged, TextChangedEvent and the typed checkbox
 * callbacks fire.
 */
using BYMModels.Enums;
using Bunit;
using Client.Components.Example.Data;
using Client.Components.InputGroups;
using Client.Components.Models;
using Client.Components.Uretim;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Client.Components.Tests;

/// <summary>
/// Render, Services and JSInterop are inherited members. The class declares no fields, so each test
/// depends only on what it renders itself.
/// </summary>
public class InputsTests : ExampleContext
{
    [Fact]
    public async Task QUAVINEXInput_edits_a_percentage_and_raises_shortcuts()
    {
        // The text input and the floating input below both append to this one list, so its final
        // order covers both components.
        var got = new List<int>();
        var keys = new List<string>();
        var cut = Render<QUAVINEXInput<int>>(p => p.Add(x => x.Label, "Oran").Add(x => x.Type, InputGroupType.Percentage).Add(x => x.Value, 15)
            .Add(x => x.Shortcuts, ["F2"]).Add(x => x.ShortcutPressed, e => keys.Add(e.Key)).Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Oran", cut.Find("label .label-text").TextContent);
        // The Percentage type shows the bound 15 with a trailing percent sign.
        Assert.Equal("15%", cut.Find("input").GetAttribute("value"));

        await cut.Find("input").InputAsync("20");
        await cut.Find("input").BlurAsync();
        // HandleKeyDown runs inside InvokeAsync so it executes on the renderer's dispatcher.
        // ArrowUp steps the typed 20 up to 21. F3 is not in Shortcuts and is ignored, and F2 is
        // reported to ShortcutPressed without changing the value.
        await cut.InvokeAsync(() => { cut.Instance.HandleKeyDown("ArrowUp"); cut.Instance.HandleKeyDown("F3"); cut.Instance.HandleKeyDown("F2"); });
        // This component is separate and starts at 15, so ArrowDown lowers it to 14.
        var floating = Render<QUAVINEXFloatingInput<int>>(p => p.Add(x => x.Type, InputGroupType.Percentage).Add(x => x.Value, 15).Add(x => x.ValueChanged, v => got.Add(v)));
        await floating.InvokeAsync(() => floating.Instance.HandleKeyDown("ArrowDown"));

        // 20 comes from typing, 21 from ArrowUp and 14 from the floating ArrowDown. The blur and
        // the shortcut keys add no entries.
        Assert.Equal([20, 21, 14], got);
        Assert.Equal("21%", cut.Find("input").GetAttribute("value"));
        Assert.Equal("14%", floating.Find("input").GetAttribute("value"));
        Assert.Equal(["F2"], keys);
    }

    [Fact]
    public async Task QUAVINEXInput_masks_follow_the_Type()
    {
        // Each row holds a type, an input its mask accepts, and one it rejects: a letter among
        // digits, twelve digits where ten fit, a non-digit in the postal code, an IBAN without the
        // TR prefix, a space, and a fourth character past BelgeKod_Length.
        foreach (var (type, good, bad) in new[] {
            (InputGroupType.Tckn, "12345678901", "1234567890a"), (InputGroupType.Vkn, "1234567890", "123456789012"),
            (InputGroupType.PostaKodu, "34000", "3400x"), (InputGroupType.Iban, "TR12 3456 7890 1234 5678 9012 34", "DE12 3456"),
            (InputGroupType.StringWithoutSpace, "abc_1", "ab c"), (InputGroupType.BelgeKod, "ABC", "ABCD") })
        {
            var got = new List<string>();
            // BelgeKod_Length is set for every row, but only the BelgeKod row uses it: ABC fits
            // the length of 3 and ABCD does not.
            var cut = Render<QUAVINEXInput<string>>(p => p.Add(x => x.Type, type).Add(x => x.BelgeKod_Length, 3).Add(x => x.ValueChanged, v => got.Add(v)));
            await cut.Find("input").InputAsync(bad);
            await cut.Find("input").InputAsync(good);
            // Distinct allows the good value to be raised more than once. The assertion only
            // requires that the rejected input raised nothing else.
            Assert.Equal([good], got.Distinct());
        }
        var d = Render<QUAVINEXInput<double>>(p => p.Add(x => x.Type, InputGroupType.Double).Add(x => x.Double_AfterDecimalCharCount, 3).Add(x => x.Value, 1.5));
        // The expected text comes from ToString("N3") rather than a literal, so it follows the
        // current culture's separators. Double_AfterDecimalCharCount of 3 pads 1.5 to three
        // decimals.
        Assert.Equal(1.5.ToString("N3"), d.Find("input").GetAttribute("value"));
    }

    [Fact]
    public void QUAVINEXInput_clamps_Value_to_MaxValue_and_MinValue()
    {
        var got = new List<int>();
        var cut = Render<QUAVINEXInput<int>>(p => p.Add(x => x.Value, 150).Add(x => x.MaxValue, 100).Add(x => x.ValueChanged, v => got.Add(v)));
        // Re-rendering with -5 and no MinValue raises 0, so zero acts as the lower bound here.
        cut.Render(p => p.Add(x => x.Value, -5));
        // No ValueChanged is bound here, yet the instance's own Value is still clamped from 7.5 to
        // 5.
        var d = Render<QUAVINEXInput<double>>(p => p.Add(x => x.Value, 7.5).Add(x => x.MaxValue, 5));

        Assert.Equal([100, 0], got);
        Assert.Equal(5.0, d.Instance.Value);
    }

    [Fact]
    public async Task QUAVINEXInput_in_grid_renders_bare_and_focused()
    {
        var cut = Render<QUAVINEXInput<string>>(p => p.Add(x => x.InGrid, true).Add(x => x.Label, "Kod"));

        // InGrid suppresses the label even though a Label is supplied.
        Assert.Empty(cut.FindAll("label"));
        Assert.Contains("auto-select-on-focus", cut.Find("div").ClassName);
        // Focus is requested asynchronously after rendering. The loop therefore polls the recorded
        // invocations up to 100 times, 10 ms apart, reading them on the dispatcher.
        // VerifyFocusAsyncInvoke then checks that FocusAsync was called.
        for (var i = 0; i < 100 && await cut.InvokeAsync(() => JSInterop.Invocations["Blazor._internal.domWrapper.focus"].Count) == 0; i++) await Task.Delay(10);
        JSInterop.VerifyFocusAsyncInvoke();
    }

    [Fact]
    public async Task QUAVINEXFloatingInput_shows_label_and_tooltip_and_binds_value()
    {
        var got = new List<string>();
        var cut = Render<QUAVINEXFloatingInput<string>>(p => p.Add(x => x.Label, "Ad").Add(x => x.InputTooltip, "Adınız").Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Ad", cut.Find("label").TextContent);
        // The tooltip text lands in the Bootstrap data-bs-title attribute of the input.
        Assert.Equal("Adınız", cut.Find("input").GetAttribute("data-bs-title"));
        // The label's for attribute matches the input id, so the two are linked.
        Assert.Equal(cut.Find("label").GetAttribute("for"), cut.Find("input").Id);

        await cut.Find("input").InputAsync("Ali");

        Assert.Equal(["Ali"], got);
    }

    [Fact]
    public async Task QUAVINEXMaskedInput_labels_the_input_and_toggles_its_info_tooltip()
    {
        var got = new List<string>();
        var cut = Render<QUAVINEXMaskedInput<string>>(p => p.Add(x => x.Label, "Kod").Add(x => x.InfoTooltip, "Stok kodu").Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Kod", cut.Find("label").TextContent);

        // Clicking the info icon adds the show class to the shared .global-tooltip element, and
        // the input keeps binding afterwards.
        await cut.Find(".tooltip-icon").ClickAsync();
        await cut.Find("input").InputAsync("A1");

        Assert.Contains("show", cut.Find(".global-tooltip").ClassName);
        Assert.Equal(["A1"], got);
    }

    [Fact]
    public async Task QUAVINEXTextInput_binds_text_and_raises_its_shortcuts()
    {
        var texts = new List<string>();
        var keys = new List<string>();
        var cut = Render<QUAVINEXTextInput>(p => p.Add(x => x.Label, "Açıklama").Add(x => x.Shortcuts, ["Enter"])
            .Add(x => x.ShortcutPressed, e => keys.Add(e.Key)).Add(x => x.TextChanged, t => texts.Add(t)));
        Assert.Equal("Açıklama", cut.Find("label").TextContent);

        // The text input binds on the change event, not on input, so ChangeAsync is used.
        await cut.Find("input").ChangeAsync("not");
        // Key presses are caught on the wrapping div. The a key is not a shortcut and must not
        // reach ShortcutPressed.
        await cut.Find("div.w-100").KeyDownAsync(new KeyboardEventArgs { Key = "a" });
        await cut.Find("div.w-100").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" });

        Assert.Equal(["not"], texts);
        Assert.Equal(["Enter"], keys);
    }

    [Fact]
    public async Task QUAVINEXSpinEdit_labels_and_binds_the_number()
    {
        var got = new List<int>();
        var cut = Render<QUAVINEXSpinEdit<int>>(p => p.Add(x => x.Label, "Adet").Add(x => x.Value, 2).Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Adet", cut.Find("label").TextContent);

        // The spin edit renders a number input, and the typed text is parsed to the int 5.
        await cut.Find("input[type=number]").InputAsync("5");

        Assert.Equal([5], got);
    }

    [Fact]
    public async Task QUAVINEXMemo_raises_TextChangedEvent_after_TextChanged_and_renders_bare_in_grid()
    {
        var log = new List<string>();
        var cut = Render<QUAVINEXMemo>(p => p.Add(x => x.Label, "Not").Add(x => x.TextChanged, t => log.Add("TextChanged " + t)).Add(x => x.TextChangedEvent, t => log.Add("Event " + t)));
        Assert.Equal("Not", cut.Find("label .label-text").TextContent);

        await cut.Find("textarea").ChangeAsync("abc");

        // TextChanged is raised before TextChangedEvent for the same text.
        Assert.Equal(["TextChanged abc", "Event abc"], log);

        // Without a bound TextChanged, re-rendering must not wrap the wrapper again.
        log.Clear();
        var unbound = Render<QUAVINEXMemo>(p => p.Add(x => x.TextChangedEvent, t => log.Add("Event " + t)));
        // Rendering with new parameters sets the parameters again, which is where a second
        // invocation would appear.
        unbound.Render(p => p.Add(x => x.Label, "Not"));
        await unbound.Find("textarea").ChangeAsync("x");
        Assert.Equal(["Event x"], log);
        // InGrid again drops the label.
        Assert.Empty(Render<QUAVINEXMemo>(p => p.Add(x => x.Label, "Not").Add(x => x.InGrid, true)).FindAll("label"));
    }

    [Fact]
    public async Task QUAVINEXCheckboxInput_reports_the_state_through_each_binding()
    {
        var log = new List<object>();
        var cut = Render<QUAVINEXCheckboxInput>(p => p.Add(x => x.Label, "Aktif").Add(x => x.CheckboxValueInt, 1)
            .Add(x => x.CheckboxValueChanged, v => log.Add(v)).Add(x => x.CheckboxValueIntChanged, v => log.Add(v))
            .Add(x => x.CheckboxValueByteChanged, v => log.Add(v)).Add(x => x.ValueChanged, v => log.Add(v)));
        // A CheckboxValueInt of 1 renders the box as checked.
        Assert.True(cut.Find("input").HasAttribute("checked"));

        await cut.Find("input").InputAsync(new ChangeEventArgs { Value = false });

        // The casts fix the boxed runtime types. The log holds objects, so a boxed int 0 and a
        // boxed byte 0 would not compare equal. Unchecking raises the bool, int, byte and
        // ValueChanged bindings in that order.
        Assert.Equal([false, (int?)0, (byte?)0, false], log);
        Assert.False(cut.Find("input").HasAttribute("checked"));
        // ReadOnly renders the checkbox as disabled.
        Assert.True(Render<QUAVINEXCheckboxInput>(p => p.Add(x => x.ReadOnly, true)).Find("input").HasAttribute("disabled"));
    }

    [Fact]
    public async Task QuavinexDateEdit_labels_and_binds_the_date()
    {
        var got = new List<DateTime>();
        var cut = Render<QuavinexDateEdit>(p => p.Add(x => x.Label, "Tarih").Add(x => x.Value, new DateTime(2024, 5, 1)).Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Tarih", cut.Find("label").TextContent);
        // The bound date is shown in the ISO year-month-day form of an HTML date input.
        Assert.Equal("2024-05-01", cut.Find("input").GetAttribute("value"));

        await cut.Find("input").ChangeAsync("2024-06-02");

        Assert.Equal([new DateTime(2024, 6, 2)], got);
    }

    [Fact]
    public async Task QuavinexPhoneInput_returns_digits_only_and_shows_a_new_bound_number()
    {
        var got = new List<string>();
        var cut = Render<QUAVINEXPhoneInput>(p => p.Add(x => x.Label, "Telefon").Add(x => x.ValueChanged, v => got.Add(v)));

        // Typed text may include brackets, spaces and dashes.
        await cut.Find("input[type=tel]").InputAsync("(532) 123-45 67");

        // ValueChanged receives only the ten digits, while the input keeps the formatted text on
        // screen.
        Assert.Equal(["5321234567"], got);
        Assert.Equal("(532) 123-45 67", cut.Find("input[type=tel]").GetAttribute("value"));
        // Rendering initializes the phone script through phoneInput.initAll.
        JSInterop.VerifyInvoke("phoneInput.initAll");

        // A number bound from outside is shown exactly as given, without formatting.
        cut.Render(p => p.Add(x => x.Value, "5329876543"));
        Assert.Equal("5329876543", cut.Find("input[type=tel]").GetAttribute("value"));
    }

    [Fact]
    public async Task ComboBoxInput_wraps_the_combo_with_label_and_tooltip_and_searches()
    {
        var got = new List<int>();
        // The pattern match yields null if no ExampleData is registered. The later count of four
        // items relies on the registered data holding four stocks.
        var stoklar = Services.GetService(typeof(ExampleData)) is ExampleData data ? data.Stoklar : null;
        var cut = Render<ComboBoxInput<StokModel, int>>(p => p.Add(x => x.Data, stoklar).Add(x => x.TextFieldName, "stok_adi").Add(x => x.ValueFieldName, "stok_id")
            .Add(x => x.Label, "Stok").Add(x => x.InfoTooltip, "Stok kartı").Add(x => x.ValueChanged, v => got.Add(v)));
        Assert.Equal("Stok", cut.Find("label .label-text").TextContent);
        Assert.Equal("Stok kartı", cut.Find(".global-tooltip").TextContent);

        await cut.Find(".dxbl-combobox").ClickAsync();
        Assert.Equal(4, cut.FindAll("li").Count);
        // Typing filters the list case-insensitively down to the one stock name containing the
        // text.
        await cut.Find(".dxbl-combobox input").InputAsync("som");
        Assert.Equal(["Somun M4"], cut.FindAll("li").Select(l => l.TextContent));
        await cut.Find("li").ClickAsync();

        // Clicking the item raises its stok_id, read through ValueFieldName.
        Assert.Equal([2], got);
        var bare = Render<ComboBoxInput<StokModel, int>>(p => p.Add(x => x.Data, stoklar).Add(x => x.Label, "Stok").Add(x => x.InGrid, true));
        Assert.Empty(bare.FindAll("label"));
        // InGrid renders no label, and the outermost div is the combo box itself.
        Assert.Contains("dxbl-combobox", bare.Find("div").ClassName);
    }

    [Fact]
    public async Task ComboBoxInput_registers_its_Shortcuts_with_the_key_script()
    {
        var keys = new List<string>();
        var cut = Render<ComboBoxInput<StokModel, int>>(p => p.Add(x => x.Shortcuts, ["F2"]).Add(x => x.ShortcutPressed, e => keys.Add(e.Key)));

        // Shortcut registration passes a DotNetObjectReference to the component as the first
        // argument and the combo box's quavinex-id as the second.
        var call = JSInterop.VerifyInvoke("window.handleInputKeyPress");
        Assert.Equal(call.Arguments[1], cut.Find(".dxbl-combobox").GetAttribute("quavinex-id"));
        // The test calls HandleKeyDown through the reference, the way the key script would, to
        // simulate an F2 press.
        await cut.InvokeAsync(() => ((DotNetObjectReference<ComboBoxInput<StokModel, int>>)call.Arguments[0]).Value.HandleKeyDown("F2"));

        Assert.Equal(["F2"], keys);
    }

    [Fact]
    public async Task BymIstasyon_combos_list_their_statuses_and_operations()
    {
        var got = new List<int>();
        var durum = Render<BymIstasyonDurumComboBox<int>>(p => p.Add(x => x.Value, (int)OPERASYON_BUTTONS.BASLADI)
            .Add(x => x.Dictionary, new() { [OPERASYON_BUTTONS.BASLADI] = "Çalışıyor" }).Add(x => x.ValueChanged, v => got.Add(v)));
        // DefaultDatas is read from the rendered instance, so Data can only be supplied on this
        // second render.
        durum.Render(p => p.Add(x => x.Data, durum.Instance.DefaultDatas));
        // The Dictionary entry replaces the display text for BASLADI, and the play icon marks that
        // status.
        Assert.Equal("Çalışıyor", durum.Find("span").TextContent);
        Assert.NotNull(durum.Find("i.la-play"));

        await durum.Find(".flex-grow-1").ClickAsync();
        Assert.Equal(6, durum.FindAll("li").Count);
        // With all six statuses listed, the fourth entry is TAMAMLANDI.
        await durum.FindAll("li")[3].ClickAsync();
        Assert.Equal([(int)OPERASYON_BUTTONS.TAMAMLANDI], got);

        var islem = Render<BymIstasyonIslemComboBox<int>>(p => p.Add(x => x.Value, (int)OPERASYON_ISLEMLERI.TADILAT_REVIZE));
        islem.Render(p => p.Add(x => x.Data, islem.Instance.DefaultDatas));
        Assert.Equal("Revize (Tadilat)", islem.Find("span").TextContent);
        await islem.Find(".flex-grow-1").ClickAsync();
        // The operations are listed in this fixed order.
        Assert.Equal(["Yeni Üretim", "Revize (Tadilat)", "Revize (Tekrar Üretim)", "İptal"], islem.FindAll("li span").Select(s => s.TextContent));
    }

    [Fact]
    public async Task BymIstasyon_combos_show_Value_for_UretimMaster_and_raise_NullableValueChanged()
    {
        // ForUretimMaster shows the text for Value even though no Data is supplied.
        var master = Render<BymIstasyonDurumComboBox<int>>(p => p.Add(x => x.ForUretimMaster, true).Add(x => x.Value, (int)OPERASYON_BUTTONS.TAMAMLANDI));
        Assert.Equal("Tamamlandı", master.Find("span").TextContent);

        var got = new List<int?>();
        // Only NullableValueChanged is bound, so the selections below arrive as int? values.
        var durum = Render<BymIstasyonDurumComboBox<int>>(p => p.Add(x => x.NullableValueChanged, v => got.Add(v)));
        durum.Render(p => p.Add(x => x.Data, durum.Instance.DefaultDatas));
        await durum.Find(".flex-grow-1").ClickAsync();
        await durum.FindAll("li")[1].ClickAsync();
        var islem = Render<BymIstasyonIslemComboBox<int>>(p => p.Add(x => x.NullableValueChanged, v => got.Add(v)));
        islem.Render(p => p.Add(x => x.Data, islem.Instance.DefaultDatas));
        await islem.Find(".flex-grow-1").ClickAsync();
        await islem.FindAll("li")[2].ClickAsync();

        // The second status is BASLADI and the third operation is TEKRAR_URETIM_REVIZE.
        Assert.Equal([(int)OPERASYON_BUTTONS.BASLADI, (int)OPERASYON_ISLEMLERI.TEKRAR_URETIM_REVIZE], got);
    }

    [Fact]
    public async Task GridCheckboxColumn_shows_badges_and_filters_with_the_filter_row_checkbox()
    {
        // The column is added through a RenderTreeBuilder with FieldName pointing at the Aktif
        // property of the anonymous rows.
        var cut = Render<DxGrid>(p => p.Add(x => x.ShowFilterRow, true).Add(x => x.Data, new[] { new { Ad = "A", Aktif = true }, new { Ad = "B", Aktif = false } })
            .Add(x => x.Columns, b => { b.OpenComponent<GridCheckboxColumn>(0); b.AddAttribute(1, "FieldName", "Aktif"); b.CloseComponent(); }));
        string Badges() => string.Join(",", cut.FindAll("tbody .badge").Select(s => s.TextContent));
        // Each boolean cell is shown as a badge, true first and false second in row order.
        Assert.Equal("Evet,Hayır", Badges());

        // The same event value yields a different filter on each change, so the filter row
        // checkbox steps through states rather than reading the posted value.
        await cut.Find(".dxbl-grid-filter-row input[type=checkbox]").ChangeAsync(true);
        Assert.Equal("Hayır", Badges());
        await cut.Find(".dxbl-grid-filter-row input[type=checkbox]").ChangeAsync(true);
        Assert.Equal("Evet", Badges());
    }

    [Fact]
    public async Task QUAVINEXFloatingInput_keeps_the_decimals_of_a_double()
    {
        var events = new List<string>();
        var values = new List<double>();
        // MaxCharacter is 4, exactly the length of 12.5 in a culture with a one-character decimal
        // separator.
        var cut = Render<QUAVINEXFloatingInput<double>>(p => p.Add(x => x.Type, InputGroupType.Double).Add(x => x.MaxCharacter, 4)
            .Add(x => x.TextChangedEvent, t => events.Add(t)).Add(x => x.ValueChanged, v => values.Add(v)));

        await cut.Find("input").InputAsync(12.5.ToString());

        Assert.Equal([12.5.ToString()], events);
        // The last ValueChanged still carries the fractional part, so the decimals survive the
        // character limit.
        Assert.Equal(12.5, values.Last());
    }

    [Fact]
    public async Task MaxCharacter_longer_than_the_text_still_raises_TextChangedEvent()
    {
        var events = new List<string>();
        await Render<QUAVINEXInput<string>>(p => p.Add(x => x.MaxCharacter, 10).Add(x => x.TextChangedEvent, t => events.Add(t))).Find("input").InputAsync("abc");
        await Render<QUAVINEXFloatingInput<string>>(p => p.Add(x => x.MaxCharacter, 10).Add(x => x.TextChangedEvent, t => events.Add(t))).Find("input").InputAsync("xyz");

        // A limit longer than the text does not suppress TextChangedEvent for either input.
        Assert.Equal(["abc", "xyz"], events);
    }

    [Fact]
    public async Task MaxCharacter_on_an_int_input_still_raises_ValueChanged_and_TextChangedEvent()
    {
        var log = new List<string>();
        await Render<QUAVINEXInput<int>>(p => p.Add(x => x.MaxCharacter, 3).Add(x => x.ValueChanged, v => log.Add("Value " + v))
            .Add(x => x.TextChangedEvent, t => log.Add("Text " + t))).Find("input").InputAsync("12");
        await Render<QUAVINEXFloatingInput<int>>(p => p.Add(x => x.MaxCharacter, 3).Add(x => x.ValueChanged, v => log.Add("Value " + v))
            .Add(x => x.TextChangedEvent, t => log.Add("Text " + t))).Find("input").InputAsync("34");

        // Each input raises ValueChanged twice with the parsed number, then TextChangedEvent once.
        Assert.Equal(["Value 12", "Value 12", "Text 12", "Value 34", "Value 34", "Text 34"], log);
    }

    [Fact]
    public async Task QUAVINEXInput_password_raises_ValueChanged_also_for_a_nullable_type()
    {
        var got = new List<string>();
        var cut = Render<QUAVINEXInput<string>>(p => p.Add(x => x.Password, true).Add(x => x.ValueChanged, v => got.Add(v)));

        // Password mode renders a password input that binds on change.
        await cut.Find("input[type=password]").ChangeAsync("gizli");
        var pins = new List<int?>();
        await Render<QUAVINEXInput<int?>>(p => p.Add(x => x.Password, true).Add(x => x.ValueChanged, v => pins.Add(v))).Find("input[type=password]").ChangeAsync("1234");

        Assert.Equal(["gizli"], got);
        // For a nullable int, the text is parsed to 1234.
        Assert.Equal([1234], pins);
    }

    [Fact]
    public async Task QUAVINEXCheckboxInput_raises_CheckboxValueShortChanged()
    {
        var got = new List<short?>();
        var cut = Render<QUAVINEXCheckboxInput>(p => p.Add(x => x.CheckboxValueShortChanged, v => got.Add(v)));

        await cut.Find("input").InputAsync(new ChangeEventArgs { Value = true });

        // Checking the box raises 1 through the short binding.
        Assert.Equal([(short?)1], got);
    }

    [Fact]
    public async Task BymIstasyonDurumComboBox_IgnoreDurums_leaves_the_named_statuses_out()
    {
        // The statuses combine with a bitwise OR, so several can be excluded with one value.
        var cut = Render<BymIstasyonDurumComboBox<int>>(p => p.Add(x => x.IgnoreDurums, OPERASYON_BUTTONS.PARK | OPERASYON_BUTTONS.KAPALI));
        cut.Render(p => p.Add(x => x.Data, cut.Instance.DefaultDatas));

        await cut.Find(".flex-grow-1").ClickAsync();

        // The four remaining statuses keep their default order.
        Assert.Equal(["Beklemede", "Başladı", "Durduruldu", "Tamamlandı"], cut.FindAll("li span").Select(s => s.TextContent));
    }
}
