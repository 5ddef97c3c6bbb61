/*
 * Plain tax-rate record with no behaviour: five Rate values sit beside five DamtLow and four
 * DamtHigh doubles.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class TaxRate
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public string? Alias { get; set; }
    public bool IsHidden { get; set; }
    public int? Type { get; set; }
    /// <summary>
    /// Every Damt value is a double, unlike the decimal money fields elsewhere, so these values can
    /// carry binary rounding.
    /// </summary>
    public double? DamtStdDed { get; set; }
    public double? DamtLow1 { get; set; }
    public double? DamtLow2 { get; set; }
    public double? DamtLow3 { get; set; }
    public double? DamtLow4 { get; set; }
    public double? DamtLow5 { get; set; }
    public double? DamtHigh1 { get; set; }
    public double? DamtHigh2 { get; set; }
    public double? DamtHigh3 { get; set; }
    public double? DamtHigh4 { get; set; }
    /// <summary>
    /// Rate1 through Rate5 are independent nullable doubles, and this class does not tie them to
    /// the Damt values.
    /// </summary>
    public double? Rate1 { get; set; }
    public double? Rate2 { get; set; }
    public double? Rate3 { get; set; }
    public double? Rate4 { get; set; }
    public double? Rate5 { get; set; }
    /// <summary>
    /// RateCapGains and the Damt threshold, deduction and loss values are separate doubles, all
    /// stored as given.
    /// </summary>
    public double? RateCapGains { get; set; }
    public double? DamtStdEx { get; set; }
    public double? DamtDedBlind { get; set; }
    public double? DamtDedOver65 { get; set; }
    public double? DamtThreshDed { get; set; }
    public double? DamtThreshExemp { get; set; }
    public double? DamtMaxCapLoss { get; set; }
}
