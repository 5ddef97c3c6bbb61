namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Represents the formats an account's registered transactions are written in.
/// </summary>
public enum TransactionExportFormat
{
    /// <summary>A CSV text file.</summary>
    Csv,

    /// <summary>An Excel workbook.</summary>
    Xlsx
}

/// <summary>
/// Exports an account's registered transactions.
/// </summary>
public interface ITransactionExportService
{
    /// <summary>Gets the number of transactions exported to the file at the path.</summary>
    int ExportAccount(int accountID, string accountName, TransactionsSort sort, RegisterFilter filter,
        TransactionExportFormat format, string path);
}
