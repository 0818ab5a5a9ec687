using QUAVINEXModels.Interfaces;

namespace Client.Components.Models;

/// <summary>
/// SelectBox selecting event argümanları.
/// Select kutusunda seçim işlemi yapılırken tetiklenir.
/// </summary>
public class SelectBoxSelectingEventArgs<TModel>
    where TModel : class, IBYMApiModel
{
    public SelectBoxSelectingEventArgs(TModel model)
    {
        Model = model;
    }

    /// <summary>
    /// İşlemin iptal edilmesini sağlar.
    /// Seçim yapılmadan önce kontrol yapılması ve işlemin sonlandırılması gerektiğinde kullanılır.
    /// </summary>
    public bool Cancel { get; set; } = false;
    /// <summary>
    /// Seçilen kaynaklar
    /// </summary>
    public TModel Model { get; set; }
}
