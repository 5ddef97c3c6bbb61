namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// The outcome of an import rule export or import; FileRow names the first bad row of an import.
/// </summary>
public class ImportRuleExchangeResult
{
    public bool Success { get; set; }
    public string? ErrorKey { get; set; }
    public int FileRow { get; set; }
    public int Count { get; set; }
}
