namespace QUAVINEXModels.Models.Api;

/// <summary>
/// Header of a production order.
/// </summary>
public class UretimEmriModel
{
}

/// <summary>
/// A material line of a production order.
/// </summary>
public class UretimEmriDetayModel
{
}

/// <summary>
/// A finished-product line of a production order.
/// </summary>
public class UretimEmriMamulModel
{
    public string aciklama { get; set; }
    public double miktar { get; set; }
    public double boyu { get; set; }
    public double eni { get; set; }
    public string? stok_kod { get; set; }
    public string? stok_adi { get; set; }
    public double birim_fiyati { get; set; }
    public double tutar { get; set; }
}
