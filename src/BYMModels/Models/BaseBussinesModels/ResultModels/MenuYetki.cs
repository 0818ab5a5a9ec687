namespace BYMModels.Models.BaseBussinesModels.ResultModels;

/// <summary>
/// One menu entry the user may open, as the server returns it.
/// </summary>
public class MenuYetki
{
}
