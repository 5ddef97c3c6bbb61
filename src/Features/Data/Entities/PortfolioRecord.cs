/*
 * Plain portfolio row for an account. Amount is a required decimal that defaults to 0, while the
 * user, employer, dividend and interest amounts are nullable.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class PortfolioRecord
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public int? SecurityID { get; set; }
    public bool IsPostponed { get; set; }
    public bool IsSelected { get; set; }
    public decimal? UserAmount { get; set; }
    public decimal? EmployerAmount { get; set; }
    public decimal? DividendAmount { get; set; }
    public decimal? InterestAmount { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Price and Quantity are doubles, so math on them can carry binary rounding that the decimal
    /// amounts avoid.
    /// </summary>
    public double? Price { get; set; }
    public double? Quantity { get; set; }
    public bool IsFractional { get; set; }
}
