/*
 * Plain statement-line record for an account that puts banking, bill-payment and investment fields
 * into one flat shape. It has no behaviour. Most fields are nullable, so a row may leave any of
 * them null. Amount and Frequency are required and default to 0.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Statement
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public string? ToAccountNumber { get; set; }
    public int? AtTo { get; set; }
    public decimal? LastStmtAmount { get; set; }
    public string? BranchIdTo { get; set; }
    public string? BankIdTo { get; set; }
    public string? PayeeName { get; set; }
    public string? PayId { get; set; }
    public DateTime? PostDate { get; set; }
    /// <summary>
    /// Amount is a non-nullable decimal, so a value that was never set reads as 0.
    /// </summary>
    public decimal Amount { get; set; }
    public string? Memo { get; set; }
    public string? ProvId { get; set; }
    public int? OnlineTransactionType { get; set; }
    public string? Number { get; set; }
    public string? FiStmtId { get; set; }
    public int? Sic { get; set; }
    public int? ClearedStatus { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public int? CpmtsOL { get; set; }
    public string? ApayModelId { get; set; }
    public string? UserAcctAtPay { get; set; }
    public string? ClientId { get; set; }
    public int? AddressID { get; set; }
    public int? StatementType { get; set; }
    public int? SecurityType { get; set; }
    /// <summary>
    /// UnitPrice and Quantity are doubles, while ParAmount and CommissionAmount are decimals.
    /// </summary>
    public double? UnitPrice { get; set; }
    public string? SecurityName { get; set; }
    public string? SecuritySymbol { get; set; }
    public string? UIDType { get; set; }
    public string? UID { get; set; }
    /// <summary>
    /// TradeDate and SettleDate are separate nullable dates, and this class does not relate them.
    /// </summary>
    public DateTime? TradeDate { get; set; }
    public int? Action { get; set; }
    public decimal? CommissionAmount { get; set; }
    public int? IncomeType { get; set; }
    public int? LotType { get; set; }
    /// <summary>
    /// CshrPre, CshrPost, CshrNumerator and CshrDenominator are four independent nullable ints, and
    /// this class does no arithmetic on them.
    /// </summary>
    public int? CshrPre { get; set; }
    public int? CshrPost { get; set; }
    public int? CshrNumerator { get; set; }
    public int? CshrDenominator { get; set; }
    public DateTime? SettleDate { get; set; }
    public double? Quantity { get; set; }
    public decimal? ParAmount { get; set; }
    public DateTime? MaturityDate { get; set; }
    public string? IntlChkSumTo { get; set; }
}
