namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Reads a camt.053 statement into the one current preview and imports the ticked rows.
/// </summary>
public class BankStatementImportService : IBankStatementImportService
{
    public BankImportPreview BeginPreview(int accountID, string path) => throw new NotImplementedException();
    public BankImportPreview? GetPreview() => throw new NotImplementedException();
    public void ClearPreview() => throw new NotImplementedException();
    public BankImportResult Commit(int accountID, IReadOnlyList<BankImportCommit> commits) => throw new NotImplementedException();
}
