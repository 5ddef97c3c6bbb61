namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// A preview row the user ticked, with what to save for it.
/// </summary>
public class BankImportCommit
{
    public int RowIndex { get; set; }
    public string? BankReference { get; set; }
    public RegisterTransactionEdit? Edit { get; set; }
}
