namespace Client.Components.Models.Objects;

public abstract class ImportRequestAccessModel
{
    /// <summary>
    /// Yetki kontrolü bu alan ile yapılıyor.
    /// </summary>

    public required int UserID { get; set; }

    /// <summary>
    /// Kullanıcının kimlik denetleme işlemine yapılan doğrulanmış string veri
    /// </summary>

    public required string UserToken { get; set; }
}
