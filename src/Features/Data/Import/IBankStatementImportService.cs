namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Parses a bank statement export into a preview and imports the reviewed rows.
/// </summary>
public interface IBankStatementImportService
{
    /// <summary>
    /// Parses the statement at the path into a preview for the account; GetPreview returns it until
    /// ClearPreview.
    /// </summary>
    BankImportPreview BeginPreview(int accountID, string path);
    BankImportPreview? GetPreview();
    void ClearPreview();
    BankImportResult Commit(int accountID, IReadOnlyList<BankImportCommit> commits);
}
