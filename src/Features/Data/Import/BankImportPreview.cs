namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// The statement rows read for the preview dialog, for one account.
/// </summary>
public class BankImportPreview
{
    public int AccountID { get; set; }
    public string FileName { get; set; } = string.Empty;
    public IReadOnlyList<BankImportPreviewRow> Rows { get; set; } = [];
    /// <summary>
    /// Entries of the file that could not be read.
    /// </summary>
    public int SkippedInvalid { get; set; }
}

/// <summary>
/// One statement entry; ExistingTransactionId is set when the account already holds it.
/// </summary>
public class BankImportPreviewRow
{
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public string? StatementName { get; set; }
    public string? Purpose { get; set; }
    public string? BankReference { get; set; }
    public int? ExistingTransactionId { get; set; }
    /// <summary>
    /// True when the match is only by date and amount, not by bank reference.
    /// </summary>
    public bool MatchesDateAndAmount { get; set; }
}
