namespace Client.Components.InputGroups;

/// <summary>
/// Holds a value so that date and time editors get a member-access expression for it.
/// </summary>
public class TempDataHolder<T>(T tempProp)
{
    public T tempProp { get; set; } = tempProp;
}
