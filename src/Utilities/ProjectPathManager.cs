/*
 * Process-wide wwwroot path holder, empty until some caller assigns it.
 */
namespace Client.Components.Utilities;

public class ProjectPathManager
{
    public static string WWWROOT_PATH { get; set; } = "";
}
