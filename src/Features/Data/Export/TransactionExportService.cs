namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Writes an account's register, as the register shows it, to CSV or XLSX.
/// </summary>
public class TransactionExportService : ITransactionExportService
{
    public int ExportAccount(int accountID, string accountName, TransactionsSort sort, RegisterFilter filter,
        TransactionExportFormat format, string path) => throw new NotImplementedException();
}
