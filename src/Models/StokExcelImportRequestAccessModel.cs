/*
 * Adds an optional job id, type and scheme to the user id and token.
 */
using Client.Components.Models.Objects;

namespace Client.Components.Models;

public class StokExcelImportRequestAccessModel : ImportRequestAccessModel
{
    public string? jobId { get; set; }
    public string? type { get; set; }
    public int? scheme { get; set; }
}
