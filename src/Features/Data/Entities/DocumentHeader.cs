/*
 * Holds document-wide settings as plain settable properties with no logic, so other code reads and
 * writes them directly. Most members are nullable, so a value that is not there stays null instead
 * of turning into zero. ID and Status are plain ints and default to 0.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class DocumentHeader
{
    public int ID { get; set; }
    public int? Magic { get; set; }
    public int? DecimalPlaces { get; set; }
    public string? Backup { get; set; }
    public int? LocaleId { get; set; }
    /// <summary>
    /// These Last…CategoryID properties, like the gain, interest and dividend CategoryID properties
    /// further down, are bare int IDs rather than object references, so callers must look each one
    /// up separately.
    /// </summary>
    public int? LastServiceCategoryID { get; set; }
    public int? LastInterestEarnedCategoryID { get; set; }
    public int? LastInterestPaidCategoryID { get; set; }
    public int? LastOpeningAdjustmentCategoryID { get; set; }
    public int? LastEndingAdjustmentCategoryID { get; set; }
    public int? CurrentCurrencyID { get; set; }
    public int? VersionFlags { get; set; }
    public int Status { get; set; }
    public int? OnlineMacId { get; set; }
    public int? DefaultCurrencyID { get; set; }
    public int? LastFinancialInstitutionID { get; set; }
    public int? ShortTermCapitalGainCategoryID { get; set; }
    public int? LongTermCapitalGainCategoryID { get; set; }
    public int? TaxableInterestCategoryID { get; set; }
    public int? TaxExemptInterestCategoryID { get; set; }
    public int? DividendCategoryID { get; set; }
    public int? ShortTermCapitalGainDistributionCategoryID { get; set; }
    public int? LongTermCapitalGainDistributionCategoryID { get; set; }
    public string? MguidFile { get; set; }
    /// <summary>
    /// Nullable, so an unset expiry stays null instead of DateTime.MinValue.
    /// </summary>
    public DateTime? ExpireDate { get; set; }
}
