namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents how often a recurring transaction recurs.
/// </summary>
public enum TransactionFrequency
{
    /// <summary>
    /// None marks a transaction that does not recur.
    /// </summary>
    None,
    Day,
    Week,
    Month,
    Quarter,
    Year
}
