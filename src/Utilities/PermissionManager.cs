/*
 * Holds a user's menu and permission lists and answers permission checks against them. Every check
 * returns false until Initialize has run, and Clear returns it to that state.
 */
using BYMModels.Models.BaseBussinesModels.ResultModels;

namespace Client.Components.Utilities;

public class PermissionManager
{
    public List<MenuYetki> menu_yetki { get; private set; } = [];
    public HashSet<string> user_yetki { get; private set; } = [];
    public bool IsInitialized { get; private set; } = false;

    public void Initialize(List<MenuYetki> menuler, List<string> yetkiler)
    {
        menu_yetki = menuler;
        // Copied into a set, so duplicate names collapse and lookups match case-sensitively.
        user_yetki = [.. yetkiler];
        IsInitialized = true;
    }

    public bool HasPermission(string permissionName)
    {
        if (!IsInitialized) return false;
        return user_yetki.Contains(permissionName);
    }

    public bool HasAnyPermission(params string[] permissionNames)
    {
        if (!IsInitialized) return false;
        return permissionNames.Any(p => user_yetki.Contains(p));
    }

    /// <summary>
    /// With an empty argument list this returns true once initialized, while HasAnyPermission
    /// returns false.
    /// </summary>
    public bool HasAllPermissions(params string[] permissionNames)
    {
        if (!IsInitialized) return false;
        return permissionNames.All(p => user_yetki.Contains(p));
    }

    public void Clear()
    {
        IsInitialized = false;
        // This empties the very list passed to Initialize, because it was stored without copying.
        menu_yetki.Clear();
        user_yetki.Clear();
    }
}
