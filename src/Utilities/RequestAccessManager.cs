/*
 * Process-wide static maps from a Guid to access models for two kinds of Excel import request,
 * shared by every caller.
 */
using Client.Components.Models;
using Client.Components.Models.Objects;

namespace Client.Components.Utilities;

public static class RequestAccessManager
{
    public static Dictionary<Guid, ImportRequestAccessModel> ExcelRequestAccesses { get; } = [];

    public static Dictionary<Guid, StokExcelImportRequestAccessModel> StokExcelRequestAccesses { get; } = [];
}
