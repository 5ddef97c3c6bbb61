/*
 * Holds one transaction row: its account, an amount and dates, optional links to a linked account,
 * a transfer counterpart, a payee, a security and two classifications, plus navigation to splits
 * and investment details. Properties marked JsonIgnore are left out when the entity is serialized
 * with System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Transaction
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public int? LinkedAccountID { get; set; }
    public int? TransferTransactionID { get; set; }
    public int? PayeeID { get; set; }
    public DateTime Date { get; set; }
    /// <summary>
    /// This JsonIgnore, like the others below, drops the property from JSON output, so it is also
    /// not filled in from JSON input.
    /// </summary>
    [JsonIgnore]
    public DateTime? SentDate { get; set; }
    public DateTime? ClearedDate { get; set; }
    public DateTime? PostDate { get; set; }
    public int? ClearedStatus { get; set; }
    public int? SecurityID { get; set; }
    /// <summary>
    /// Money values use decimal, while FrqInstCount below is a double.
    /// </summary>
    public decimal Amount { get; set; }
    public string? Number { get; set; }
    public string? BankReference { get; set; }

    public int CategoryID { get; set; }
    public int? Frequency { get; set; }
    [JsonIgnore]
    public bool IsDefPmt { get; set; }
    public string? Purpose { get; set; }
    [JsonIgnore]
    public int? OnlineTransactionType { get; set; }
    [JsonIgnore]
    public int? EntryMethodsFlags { get; set; }
    public bool IsEstimated { get; set; }
    public int? PaymentStatus { get; set; }
    public decimal? VatAmount { get; set; }
    [JsonIgnore]
    public int? TtFlags { get; set; }
    public int? Action { get; set; }
    public double? FrqInstCount { get; set; }
    public int? RecurrenceDay { get; set; }
    public int? Classification1ID { get; set; }
    public int? Classification2ID { get; set; }
    [JsonIgnore]
    public bool IsPrint { get; set; }
    [JsonIgnore]
    public string? FiStmtId { get; set; }
    [JsonIgnore]
    public int? OnlineStatus { get; set; }
    [JsonIgnore]
    public bool IsDebtPlan { get; set; }
    [JsonIgnore]
    public int? AmountEntryType { get; set; }

    // ---- Navigation ----
    public List<Split>? Splits { get; set; }   // null = not a split
    public InvestmentTransaction? Investment { get; set; }   // null = not an investment transaction

    // Not a database column — computed at query time
    [JsonIgnore]
    public decimal Balance { get; set; }
}
