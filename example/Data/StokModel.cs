/*
 * Stock card rows held by ExampleData and served to the select boxes through the lookups
 * ExampleServices registers for this type.
 */
using QUAVINEXModels.Attributes;
using QUAVINEXModels.Interfaces;

namespace Client.Components.Example.Data;

/// <summary>
/// The example's one lookup model: a stock card.
/// </summary>
[SelectBoxMultiSelectionText("{0} stok seçildi")]
public class StokModel : IBYMApiModel
{
    [SelectBoxIdentityColumn]
    public int stok_id { get; set; }

    [SelectBoxInputIdentityColumn]
    [SelectBoxColumn(caption = "Stok Kodu", width = "120px", minWidth = 80)]
    public string stok_kodu { get; set; }

    [SelectBoxTextColumn]
    [SelectBoxColumn(caption = "Stok Adı", minWidth = 120)]
    public string stok_adi { get; set; }

    /// <summary>
    /// This property is not a string, so ExampleData.Filter compares range bounds on it as doubles.
    /// </summary>
    [SelectBoxColumn(caption = "Fiyat", width = "90px")]
    public double fiyat { get; set; }
}
