/*
 * Defines a mutable account record of identifiers, amounts, dates, flags and integer links to
 * other records, with no behavior of its own. The System.Text.Json import supplies JsonIgnore,
 * which makes the System.Text.Json serializer skip the marked members in both directions, so after
 * a JSON round trip they hold their type default. Non-nullable members such as ID, Status,
 * InitialAmount, Frequency and the bool flags can never be null and start at 0 or false, while the
 * nullable ones can be null.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data.Entities;

/// <summary>
/// There is no constructor, so every property starts at its type default: 0, 0m, false or null.
/// </summary>
public class Account
{
    public int ID { get; set; }
    public int Status { get; set; }
    public int? AccountType { get; set; }
    public string? Alias { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// Nullable, so null means no linked account; nothing here checks the value against an existing
    /// Account ID.
    /// </summary>
    public int? RelatedAccountID { get; set; }
    public int? AddressID { get; set; }
    public decimal? LimitAmount { get; set; }
    /// <summary>
    /// Unlike LimitAmount this cannot be null, so an account built without setting it starts at 0m.
    /// </summary>
    public decimal InitialAmount { get; set; }
    /// <summary>
    /// Because of JsonIgnore, a deserialized Account has null here even when the JSON contains this
    /// key.
    /// </summary>
    [JsonIgnore]
    public decimal? OpenRecAmount { get; set; }
    [JsonIgnore]
    public decimal? EndRecAmount { get; set; }
    public DateTime? OpenDate { get; set; }
    [JsonIgnore]
    public DateTime? EndRecDate { get; set; }
    [JsonIgnore]
    public DateTime? OpenRecDate { get; set; }
    public bool IsFavorite { get; set; }
    public bool IsClosed { get; set; }
    [JsonIgnore]
    public bool IsInRec { get; set; }
    public bool IsTaxRel { get; set; }
    public bool IsRetirement { get; set; }
    public string? Comment { get; set; }
    public int? FinancialInstitutionID { get; set; }
    public string? Contact { get; set; }
    public string? Fax { get; set; }
    public string? Voice { get; set; }
    public int? CurrencyID { get; set; }
    public bool IsVatEnabled { get; set; }
    public int? Group { get; set; }
    [JsonIgnore]
    public bool IsStmtRequested { get; set; }
    public string? AccountNumber { get; set; }
    public bool IsAutobalance { get; set; }
    public bool IsDebtPlan { get; set; }
    [JsonIgnore]
    public int? Cpm { get; set; }
    /// <summary>
    /// Rates are doubles while money amounts are decimals, so C# needs an explicit cast to combine
    /// them, for example (decimal)IntRate * PayMinAmount.
    /// </summary>
    public double? IntRate { get; set; }
    public DateTime? IntRateChgDate { get; set; }
    public double? IntRateChg { get; set; }
    public int? FrqDebtPay { get; set; }
    public double? FrqInstDebtPayCount { get; set; }
    public DateTime? NextDebtPayDate { get; set; }
    public double? PayRateMin { get; set; }
    public decimal? PayMinAmount { get; set; }
    public decimal? SpendingAmount { get; set; }
    public int? InterestCategoryID { get; set; }
    public int? PrincipalCategoryID { get; set; }
    public int? ServiceCategoryID { get; set; }
    public int? OpeningAdjustmentCategoryID { get; set; }
    public int? EndingAdjustmentCategoryID { get; set; }
    public bool IsEmpMatch { get; set; }
    public bool IsEmpMatchPost { get; set; }
    public int? EmployerMatchCategoryID { get; set; }
    public int? EmployerMatchPostCategoryID { get; set; }
    public bool IsAdjustAmtPost { get; set; }
    public decimal? BalloonAmount { get; set; }
    public decimal? PIAmount { get; set; }
    public decimal? PaymentAmount { get; set; }
    /// <summary>
    /// Frequency is a plain int, unlike FrqCpd and FrqAdj, so it reads 0 rather than null when
    /// unset.
    /// </summary>
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public int? FrqCpd { get; set; }
    public double? FrqInstCpdCount { get; set; }
    public int? IPmtMax { get; set; }
    public double? RateUser { get; set; }
    public double? RateCalc { get; set; }
    public double? RateAPR { get; set; }
    public bool IsCanadian { get; set; }
    public bool IsCoupon { get; set; }
    public bool IsLent { get; set; }
    public bool IsARM { get; set; }
    public DateTime? NextAdjDate { get; set; }
    public int? FrqAdj { get; set; }
    public double? FrqInstAdjCount { get; set; }
    [JsonIgnore]
    public int? CtrnPartialChecks { get; set; }
    public bool IsGotInterest { get; set; }
    public bool IsGotService { get; set; }
    [JsonIgnore]
    public string? PrintId { get; set; }
    [JsonIgnore]
    public string? IntraSyncToken { get; set; }
    [JsonIgnore]
    public string? RecIntraSyncToken { get; set; }
    [JsonIgnore]
    public string? BankMailSyncToken { get; set; }
    [JsonIgnore]
    public string? PmtSyncToken { get; set; }
    [JsonIgnore]
    public string? RecPmtSyncToken { get; set; }
    [JsonIgnore]
    public string? InvMailSyncToken { get; set; }
    [JsonIgnore]
    public int? DebtHtrn { get; set; }
    /// <summary>
    /// CloseDate and IsClosed are separate members, and nothing here keeps them in step.
    /// </summary>
    public DateTime? CloseDate { get; set; }
    [JsonIgnore]
    public int? AdviceFlags { get; set; }
    [JsonIgnore]
    public DateTime? CBPostDate { get; set; }
    [JsonIgnore]
    public int? CB { get; set; }
    [JsonIgnore]
    public int? OlatHint { get; set; }
    [JsonIgnore]
    public DateTime? CBCutDate { get; set; }
    public string? BankID { get; set; }
    public string? Datev { get; set; }
    /// <summary>
    /// Raw bytes kept out of JSON; without the attribute, System.Text.Json would write a byte array
    /// as a Base64 string.
    /// </summary>
    [JsonIgnore]
    public byte[]? GdepData { get; set; }
    /// <summary>
    /// Non-nullable and JsonIgnore'd, so a deserialized Account always has Balance 0m, and any
    /// other value must be set by the code that loads it.
    /// </summary>
    [JsonIgnore]
    public decimal Balance { get; set; }
}
