namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents the kind of a register column filter.
/// </summary>
public enum RegisterFilterKind
{
    /// <summary>
    /// Picks how a column's filter value is compared: as text, as a date or as a number.
    /// </summary>
    Text,
    Date,
    Number
}
