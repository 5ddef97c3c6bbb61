/*
 * Carries the counts from one bank import, plus an optional error key, field and row index; the
 * row index starts at -1 until it is set.
 */
namespace LorsaLio.LocalMoney.Features.Data.Import;

public sealed class BankImportResult
{
    public int Added { get; set; }
    public int Updated { get; set; }
    public int SkippedDuplicate { get; set; }
    public int SkippedInvalid { get; set; }
    public string? ErrorKey { get; set; }
    public string? ErrorField { get; set; }
    public int ErrorRowIndex { get; set; } = -1;
}
