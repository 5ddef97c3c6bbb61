using LorsaLio.LocalMoney.Features.MultiLanguage;

namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Writes an account's register, as the register shows it, to CSV or XLSX.
/// </summary>
public class TransactionExportService : ITransactionExportService
{
    /// <summary>The register's column heads.</summary>
    private static readonly string[] Headers =
        ["transactions/date", "fields/recipient", "fields/category", "fields/purpose", "transactions/payment", "transactions/deposit", "transactions/balance"];

    private readonly IDataService _dataService;
    private readonly IMultiLanguageService _multiLanguageService;

    public TransactionExportService(IDataService dataService, IMultiLanguageService multiLanguageService)
    {
        _dataService = dataService;
        _multiLanguageService = multiLanguageService;
    }

    /// <summary>
    /// Writes a header row and one row per transaction the filter lets through, in the sort's order; the account
    /// name becomes the worksheet name.
    /// </summary>
    public int ExportAccount(int accountID, string accountName, TransactionsSort sort, RegisterFilter filter,
        TransactionExportFormat format, string path)
    {
        var transactions = _dataService.GetFilteredAndSortedTransactions(accountID, sort, filter, 0, int.MaxValue, out _);
        var rows = new List<IReadOnlyList<SpreadsheetCell>>(transactions.Count + 1)
        {
            Headers.Select(key => SpreadsheetCell.Text(_multiLanguageService.GetValue(key))).ToList()
        };

        // Zero amounts count as payments, as the register's payment filter has it.
        rows.AddRange(transactions.Select(transaction => new[]
        {
            SpreadsheetCell.Date(transaction.Date),
            SpreadsheetCell.Text(_dataService.GetPayeeName(transaction.PayeeID)),
            SpreadsheetCell.Text(RegisterText.Category(transaction, _dataService, _multiLanguageService)),
            SpreadsheetCell.Text(RegisterText.Purpose(transaction)),
            transaction.Amount <= 0 ? SpreadsheetCell.Number(-transaction.Amount) : default,
            transaction.Amount > 0 ? SpreadsheetCell.Number(transaction.Amount) : default,
            SpreadsheetCell.Number(transaction.Balance)
        }));

        if (format == TransactionExportFormat.Xlsx)
            SpreadsheetFile.WriteXlsx(path, SheetName(accountName), rows);
        else
            SpreadsheetFile.WriteCsv(path, rows);

        return transactions.Count;
    }

    /// <summary>A worksheet name holds at most 31 characters and none of []:*?/\.</summary>
    private static string SheetName(string accountName)
    {
        var name = new string(accountName.Where(c => "[]:*?/\\".IndexOf(c) < 0).ToArray()).Trim();
        return name.Length == 0 ? "Sheet1" : name[..Math.Min(name.Length, 31)];
    }
}
