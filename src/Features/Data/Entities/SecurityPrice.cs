/*
 * Plain price row for one security on one date. Each of Price, Strike, Open, High, Low, PE and
 * Change has its own IsFract bool stored next to it.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class SecurityPrice
{
    public int ID { get; set; }
    public int? SecurityID { get; set; }
    /// <summary>
    /// Date is non-nullable, so a row created without setting it holds DateTime.MinValue.
    /// </summary>
    public DateTime Date { get; set; }
    public int? Source { get; set; }
    public double? Price { get; set; }
    public bool IsFractPrice { get; set; }
    public double? Strike { get; set; }
    public bool IsFractStrike { get; set; }
    public double? Open { get; set; }
    public bool IsFractOpen { get; set; }
    public double? High { get; set; }
    public bool IsFractHigh { get; set; }
    public double? Low { get; set; }
    public bool IsFractLow { get; set; }
    public double? PE { get; set; }
    public bool IsFractPE { get; set; }
    public DateTime? ExpireDate { get; set; }
    public bool IsClosing { get; set; }
    /// <summary>
    /// Volume is a nullable int, so it cannot hold a count above int.MaxValue, which is
    /// 2,147,483,647.
    /// </summary>
    public int? Volume { get; set; }
    public int? SecuritySplitID { get; set; }
    public double? Change { get; set; }
    public bool IsFractChange { get; set; }
}
