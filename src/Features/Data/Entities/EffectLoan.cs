/*
 * Plain loan-term data with no behaviour. Rates and counts are doubles and money values are
 * decimals. Frequency is the only non-nullable field and defaults to 0 when unset.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class EffectLoan
{
    public int ID { get; set; }
    public double? PercentDown { get; set; }
    public double? InterestRate { get; set; }
    public int? LoanLength { get; set; }
    public decimal? BalloonAmount { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public double? InterestRateCalc { get; set; }
    public decimal? PIAmount { get; set; }
    public int? FrqCalc { get; set; }
    public double? FrqInstCalcCount { get; set; }
    public decimal? PointsFeesAmount { get; set; }
}
