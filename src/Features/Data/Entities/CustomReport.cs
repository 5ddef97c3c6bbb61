/*
 * Saved report record with a required FullName and Alias, a hidden flag, type and view numbers,
 * and raw SRPTBytes.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class CustomReport
{
    public int ID { get; set; }
    public string FullName { get; set; } = null!;
    /// <summary>
    /// FullName and Alias start as null through null! until they are set.
    /// </summary>
    public string Alias { get; set; } = null!;
    public bool IsHidden { get; set; }
    public int? ReportType { get; set; }
    public int? ReportSubType { get; set; }
    public int? TransactionView { get; set; }
    public byte[]? SRPTBytes { get; set; }
    public string? Title { get; set; }
    public int? ViewFlags { get; set; }
}
