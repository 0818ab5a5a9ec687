/*
 * Tests for the reflection-based select-box helpers, the lookup registry and the date presets in
 * Constants. StokTestModel carries the attributes that the helper extension methods read: which
 * property is the identity, the typed input key, the display text, the grid columns and the
 * multiple-selection text. SelectBoxManager is filled with delegates keyed by model type, or by
 * type and property name for searches, and is then queried through its generic methods.
 */
using Client.Components.Utilities;
using Client.Utilities;
using QUAVINEXModels.Attributes;
using QUAVINEXModels.Interfaces;

namespace Client.Components.Tests;

/// <summary>
/// The format is filled with the selected count; for 3 it yields the text asserted by
/// GetMultipleTextColumnValue(3).
/// </summary>
[SelectBoxMultiSelectionText("{0} stok seçildi")]
public class StokTestModel : IBYMApiModel
{
    [SelectBoxIdentityColumn]
    public int stok_id { get; set; }

    [SelectBoxInputIdentityColumn]
    [SelectBoxColumn(caption = "Kod", width = "120px", minWidth = 80)]
    public string stok_kodu { get; set; }

    [SelectBoxTextColumn]
    [SelectBoxColumn(caption = "Ad", visable = false)]
    public string stok_adi { get; set; }
}

public class ModelsTests
{
    [Fact]
    public void SelectBoxHelper_reads_the_model_attributes()
    {
        var model = new StokTestModel { stok_id = 7, stok_kodu = "A1", stok_adi = "Vida" };

        var columns = typeof(StokTestModel).GetColumns();
        // Only the two properties that have SelectBoxColumn come back, in declared order, so
        // stok_id is absent.
        Assert.Equal(new[] { "stok_kodu", "stok_adi" }, columns.Select(c => c.propertyName));
        // visable was never set on stok_kodu, so true here is its default; stok_adi sets it to
        // false explicitly.
        Assert.Equal(("Kod", "120px", 80, true), (columns[0].attribute.caption, columns[0].attribute.width, columns[0].attribute.minWidth, columns[0].attribute.visable));
        Assert.False(columns[1].attribute.visable);
        Assert.Equal(7, model.GetIdentityColumnValue());
        Assert.Equal("Vida", model.GetTextColumnValue());
        Assert.Equal("A1", model.GetInputIdentityColumnValue());
        // Nothing on StokTestModel enables zero identities, so the helper is expected to report
        // false.
        Assert.False(typeof(StokTestModel).GetIdentityColumnAllowZero());
        Assert.Equal("3 stok seçildi", typeof(StokTestModel).GetMultipleTextColumnValue(3));
    }

    [Fact]
    public void SelectBoxManager_dispatches_to_the_registered_lookups()
    {
        var rows = new List<StokTestModel> { new() { stok_id = 1, stok_kodu = "A1" }, new() { stok_id = 2, stok_kodu = "B2" } };
        var manager = new SelectBoxManager();
        manager.AddAction(typeof(StokTestModel), () => rows);
        manager.AddGetAction(typeof(StokTestModel), id => rows.FirstOrDefault(r => r.stok_id == id));
        // Search lookups are keyed by a (type, property name) pair, so CheckSearch below is true
        // for stok_kodu only.
        manager.AddSearchAction((typeof(StokTestModel), "stok_kodu"), text => rows.FirstOrDefault(r => r.stok_kodu == text));
        manager.AddInputGetAction(typeof(StokTestModel), input => rows.FirstOrDefault(r => r.stok_kodu == (string)input));

        Assert.Same(rows, manager.GetList<StokTestModel>());
        Assert.Equal("B2", manager.Get<StokTestModel>(2).stok_kodu);
        Assert.Equal(1, manager.GetSearch<StokTestModel>("stok_kodu", "A1").stok_id);
        Assert.Equal(2, manager.GetFromInput<StokTestModel>("B2").stok_id);
        Assert.True(manager.CheckSearch<StokTestModel>("stok_kodu"));
        Assert.False(manager.CheckSearch<StokTestModel>("stok_adi"));
        Assert.True(manager.HasGetEndpoint<StokTestModel>());
        // A manager with nothing registered returns null for GetList instead of throwing.
        Assert.Null(new SelectBoxManager().GetList<StokTestModel>());
    }

    [Fact]
    public void SelectBoxManager_fetches_by_id_and_sequence_number()
    {
        // Both rows share stok_id 1, so only the sequence number can tell them apart.
        var rows = new List<StokTestModel> { new() { stok_id = 1, stok_kodu = "A1" }, new() { stok_id = 1, stok_kodu = "A2" } };
        var manager = new SelectBoxManager();
        manager.AddGetAction(typeof(StokTestModel), id => rows.First(r => r.stok_id == id));
        // sira counts from 1: sira 2 gives ElementAtOrDefault(1), which is the second matching
        // row, A2.
        manager.AddGetAction(typeof(StokTestModel), (id, sira) => rows.Where(r => r.stok_id == id).ElementAtOrDefault(sira - 1));

        Assert.Equal("A2", manager.Get<StokTestModel>(1, 2).stok_kodu);
        // Registering the two-argument lookup does not replace the one-argument one; Get with an
        // id alone still returns the first row, A1.
        Assert.Equal("A1", manager.Get<StokTestModel>(1).stok_kodu);
    }

    [Fact]
    public void Constants_date_presets_cover_this_week_from_monday()
    {
        var presets = Constants.GetDateSelectionDates();
        // Index 4 is expected to be the preset named Bu Hafta, with a Monday start and an end six
        // days later.
        var (name, start, end) = presets[4];

        Assert.Equal("Bu Hafta", name);
        Assert.Equal(DayOfWeek.Monday, start.DayOfWeek);
        Assert.Equal(start.AddDays(6), end);
        // Today must fall inside the range on every weekday, so on a Sunday the preset has to
        // treat that day as the end of the current week.
        Assert.InRange(DateTime.Now.Date, start, end);
        // The preset at index 1 is expected to start at today's date with no time part.
        Assert.Equal(DateTime.Now.Date, presets[1].Item2);
    }
}
