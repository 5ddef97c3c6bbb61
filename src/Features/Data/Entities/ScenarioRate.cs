/*
 * Plain rate row whose only link is the nullable ScenarioRateSetID. FixedAmount is a decimal,
 * Percent is a double, and Frequency defaults to 0.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class ScenarioRate
{
    public int? ScenarioRateSetID { get; set; }
    public int? RateType { get; set; }
    public int? AccrualType { get; set; }
    public decimal? FixedAmount { get; set; }
    public double? Percent { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public int? GrowthType { get; set; }
}
