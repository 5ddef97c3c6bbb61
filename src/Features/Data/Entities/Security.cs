/*
 * Plain security record with no behaviour. Amount is a required decimal that defaults to 0, and
 * the other numbers, dates and flags are stored as given.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Security
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public string? Symbol { get; set; }
    public string? Exchange { get; set; }
    public string? Comment { get; set; }
    public decimal Amount { get; set; }
    public DateTime? MaturityDate { get; set; }
    public DateTime? SplitDate { get; set; }
    public int? SecurityType { get; set; }
    public bool IsHidden { get; set; }
    public bool IsTaxExempt { get; set; }
    /// <summary>
    /// Sic is a nullable int, the same type as the Sic field on Statement.
    /// </summary>
    public int? Sic { get; set; }
    public bool IsOLQuotes { get; set; }
    public string? UIDType { get; set; }
    public string? UID { get; set; }
    public DateTime? LastHistQuoteDate { get; set; }
    public bool IsGetHistQuotes { get; set; }
    public bool IsNewsAvailable { get; set; }
    /// <summary>
    /// D52WeekHigh, D52WeekLow and Volatility are doubles stored independently, and this class
    /// never compares them.
    /// </summary>
    public double? D52WeekHigh { get; set; }
    public double? D52WeekLow { get; set; }
    public double? Volatility { get; set; }
    public double? SharesOutstanding { get; set; }
    public int? BondType { get; set; }
}
