namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents the sort order of a register's transactions.
/// </summary>
public enum TransactionsSort
{
    /// <summary>
    /// Explicit values fix each order's number, so a stored sort keeps its meaning when members are
    /// added.
    /// </summary>
    DateAscending = 1,
    DateDescending = 2
}
