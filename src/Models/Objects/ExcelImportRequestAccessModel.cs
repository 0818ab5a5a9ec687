/*
 * Resolves a per-user folder under the web root: the user id's decimal string is the folder name,
 * so user 42 maps to WWWROOT_PATH joined with 42.
 */
using Client.Components.Utilities;
using System.Data.Common;
using System.Web;

namespace Client.Components.Models.Objects;

public class ExcelImportRequestAccessModel : ImportRequestAccessModel
{
    public string GetExcelFolderPath()
    {
        return GetExcelFolderPath(UserID);
    }

    public static string GetExcelFolderPath(int userId)
    {
        var userPath = userId.ToString();
        return Path.Combine(ProjectPathManager.WWWROOT_PATH, userPath);
    }
}
