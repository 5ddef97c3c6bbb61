namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// What a register, payment or bank import row asks to save; CategoryKind is category, split or transfer.
/// </summary>
public class RegisterTransactionEdit
{
    public DateTime Date { get; set; }
    public string? RecipientName { get; set; }
    public string? CategoryKind { get; set; }
    public string? CategoryName { get; set; }
    public string? SubCategoryName { get; set; }
    public string? Purpose { get; set; }
    public decimal Amount { get; set; }
    public bool AmountSpecified { get; set; }
    public bool AmountValid { get; set; }
    public bool CreatePayee { get; set; }
    public IReadOnlyList<RegisterSplitEdit>? Splits { get; set; }
}
