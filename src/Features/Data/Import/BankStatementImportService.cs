namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Reads a camt.053 statement into the one current preview and imports the ticked rows.
/// </summary>
public class BankStatementImportService : IBankStatementImportService
{
    private readonly IDataService _dataService;
    private readonly object _lock = new();
    private BankImportPreview? _preview;

    public BankStatementImportService(IDataService dataService)
    {
        _dataService = dataService;
    }

    /// <summary>
    /// Parses the file (throws CamtImportException when it is no statement) and marks the rows the account
    /// already holds, by bank reference or by date and amount.
    /// </summary>
    public BankImportPreview BeginPreview(int accountID, string path)
    {
        var parsed = Camt053Parser.ParseFile(path);
        var references = _dataService.GetBankReferenceIds(accountID);
        var preview = new BankImportPreview
        {
            AccountID = accountID,
            FileName = Path.GetFileName(path),
            SkippedInvalid = parsed.SkippedInvalid,
            Rows = parsed.Entries.Select(entry => new BankImportPreviewRow
            {
                Date = entry.Date,
                Amount = entry.Amount,
                StatementName = entry.StatementName,
                Purpose = entry.Purpose,
                BankReference = entry.BankReference,
                ExistingTransactionId = entry.BankReference != null && references.TryGetValue(entry.BankReference, out var id) ? id : null,
                MatchesDateAndAmount = _dataService.HasTransactionOnDateWithAmount(accountID, entry.Date, entry.Amount)
            }).ToList()
        };

        lock (_lock)
            _preview = preview;

        return preview;
    }

    public BankImportPreview? GetPreview()
    {
        lock (_lock)
            return _preview;
    }

    public void ClearPreview()
    {
        lock (_lock)
            _preview = null;
    }

    /// <summary>The data layer validates and writes the rows; the preview is dropped once that succeeded.</summary>
    public BankImportResult Commit(int accountID, IReadOnlyList<BankImportCommit> commits)
    {
        var result = _dataService.ImportBankTransactions(accountID, commits);
        if (string.IsNullOrEmpty(result.ErrorKey))
            ClearPreview();

        return result;
    }
}
