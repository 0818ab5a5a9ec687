using System.Globalization;
using QUAVINEXModels.Models.Api;

namespace Client.Components.Example.Data;

/// <summary>
/// In-memory data of the example: stock cards and saved filters.
/// </summary>
public class ExampleData
{
    public List<StokModel> Stoklar { get; } =
    [
        new() { stok_id = 1, stok_kodu = "STK001", stok_adi = "Vida M4", fiyat = 1.5 },
        new() { stok_id = 2, stok_kodu = "STK002", stok_adi = "Somun M4", fiyat = 0.75 },
        new() { stok_id = 3, stok_kodu = "STK003", stok_adi = "Pul M4", fiyat = 0.25 },
        new() { stok_id = 4, stok_kodu = "STK004", stok_adi = "Civata M8", fiyat = 3.2 },
    ];

    public List<FiltreModel> Filtreler { get; } = [];

    public StokModel Find(string text) =>
        Stoklar.FirstOrDefault(l => string.Equals(l.stok_kodu, text, StringComparison.OrdinalIgnoreCase) || string.Equals(l.stok_adi, text, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The stock rows the active filters let through: type 1 a value list (comma-joined, strings quoted),
    /// type 3 a range; filters on other fields or of other types are ignored.
    /// </summary>
    public List<StokModel> Filter(IEnumerable<Filtre> filters) =>
        (filters ?? []).Where(f => f.FilterActive).Aggregate(Stoklar.AsEnumerable(), (rows, f) =>
        {
            var property = typeof(StokModel).GetProperty(f.FilterName ?? "");
            if (property == null) return rows;
            string Text(StokModel s) => Convert.ToString(property.GetValue(s), CultureInfo.InvariantCulture);
            int Compare(StokModel s, string bound) => property.PropertyType == typeof(string)
                ? string.Compare(Text(s), bound, StringComparison.OrdinalIgnoreCase)
                : Convert.ToDouble(property.GetValue(s)).CompareTo(double.Parse(bound.Replace(',', '.'), CultureInfo.InvariantCulture));
            return f.FilterType switch
            {
                1 => rows.Where(s => (f.FilterValue1 ?? "").Split(',').Select(v => v.Trim().Trim('\'')).Contains(Text(s))),
                3 => rows.Where(s => (string.IsNullOrEmpty(f.FilterValue1) || Compare(s, f.FilterValue1) >= 0) && (string.IsNullOrEmpty(f.FilterValue2) || Compare(s, f.FilterValue2) <= 0)),
                _ => rows
            };
        }).ToList();

    /// <summary>
    /// Saves a new filter and gives its id; 0 when the page's grid already has a filter of that name.
    /// </summary>
    public int SaveFilter(FiltreModel model)
    {
        if (Filtreler.Any(l => l.master.kod == model.master.kod && l.master.sayfaadi == model.master.sayfaadi && l.master.grid == model.master.grid))
            return 0;
        model.master.id = Filtreler.Count == 0 ? 1 : Filtreler.Max(l => l.master.id) + 1;
        Filtreler.Add(model);
        return model.master.id;
    }

    public bool UpdateFilter(FiltreModel model)
    {
        int index = Filtreler.FindIndex(l => l.master.id == model.master.id);
        if (index < 0) return false;
        Filtreler[index] = model;
        return true;
    }
}
