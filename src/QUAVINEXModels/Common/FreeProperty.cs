namespace QUAVINEXModels.Common;

/// <summary>
/// Holds a value so that editors get a member-access expression for it.
/// </summary>
public class FreeProperty<T>(T text)
{
    public T text { get; set; } = text;
}
