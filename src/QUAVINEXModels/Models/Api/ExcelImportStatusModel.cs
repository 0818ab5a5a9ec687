namespace QUAVINEXModels.Models.Api;

/// <summary>
/// Progress and result of a background Excel import job; percent 100 means done.
/// </summary>
public class ExcelImportStatusModel
{
    public double percent { get; set; }
    public Dictionary<int, string> errorLines { get; set; } = new();
    public List<int> succesLines { get; set; } = new();
}
