namespace QUAVINEXModels.Models.Api;

/// <summary>
/// One active grid filter; sent to the server with each grid data request.
/// FilterType: 1 value list, 2 date range, 3 range, 4 date preset key.
/// </summary>
public class Filtre
{
    public string FilterName { get; set; }
    public string FilterValue1 { get; set; }
    public string FilterValue2 { get; set; }
    public int FilterType { get; set; }
    public string FilterDisplayName { get; set; }
    public string FilterDisplayValue { get; set; }

    public bool FilterActive => !string.IsNullOrEmpty(FilterValue1) || !string.IsNullOrEmpty(FilterValue2);

    /// <summary>
    /// The filter as a WHERE fragment; the values stay parameters named after the field (@name1, @name2).
    /// </summary>
    public override string ToString() => FilterType switch
    {
        1 => $" AND {FilterName} IN (@{FilterName}1)",
        _ when string.IsNullOrEmpty(FilterValue2) => $" AND {FilterName} >= @{FilterName}1",
        _ when string.IsNullOrEmpty(FilterValue1) => $" AND {FilterName} <= @{FilterName}2",
        _ => $" AND {FilterName} BETWEEN @{FilterName}1 AND @{FilterName}2"
    };
}

/// <summary>
/// A named, saved filter set of a page's grid.
/// </summary>
public class FiltreModel
{
    public FiltreMasModel master { get; set; }
    public List<FiltreDetModel> detayList { get; set; }
}

public class FiltreMasModel
{
    /// <summary>
    /// -1 means "no filter".
    /// </summary>
    public int id { get; set; }
    public string kod { get; set; }
    /// <summary>
    /// 1 marks the default filter.
    /// </summary>
    public int? ondeger { get; set; }
    public string grid { get; set; }
    public string sayfaadi { get; set; }
    public int tur { get; set; }
}

public class FiltreDetModel
{
    public string adi { get; set; }
    public string deger1 { get; set; }
    public string deger2 { get; set; }
    public int filtre_tur { get; set; }
}

public static class Enums
{
    public static class Filter
    {
        public enum FilterType
        {
            DateRange = 2,
            DateRange_ID = 4
        }
    }
}
