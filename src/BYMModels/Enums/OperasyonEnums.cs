namespace BYMModels.Enums;

/// <summary>
/// Status of a production station; the values are flags.
/// </summary>
public enum OPERASYON_BUTTONS : int
{
    BASLANMADI = 1,
    BASLADI = 2,
    DURDURULDU = 4,
    TAMAMLANDI = 8,
    PARK = 16,
    KAPALI = 32
}

/// <summary>
/// Kind of a production-order action.
/// </summary>
public enum OPERASYON_ISLEMLERI : int
{
    YENI_URETIM = 1,
    TADILAT_REVIZE = 2,
    TEKRAR_URETIM_REVIZE = 3,
    IPTAL = 4
}
