namespace QUAVINEXModels.Interfaces;

/// <summary>
/// Marker of every ERP API model that can be listed in a select box; id and text are found through the SelectBox attributes.
/// </summary>
public interface IBYMApiModel
{
}
