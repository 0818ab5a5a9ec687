namespace QUAVINEXModels.Models.Api;

/// <summary>
/// A reason asked for when an operation status changes: its caption, value kind, default value, whether it is required and its choices.
/// </summary>
public class UretimGerekceModel
{
    public string aciklama { get; set; }
    public short tur { get; set; }
    public string varsayilan_deger { get; set; }
    public short zorunlu { get; set; }
    public List<UretimGerekceSecimlerModel> secimler { get; set; } = new();
}

public class UretimGerekceSecimlerModel
{
    public string aciklama { get; set; }
}

public enum UretimGerekceDegerTurleri : short
{
    Secimler,
    String,
    Integer,
    Float,
    Boolean,
    Datetime
}
