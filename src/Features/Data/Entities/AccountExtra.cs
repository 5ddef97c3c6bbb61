/*
 * Holds per-account counters, a cached amount and the latest number, with no ID of its own, only a
 * non-nullable AccountID.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class AccountExtra
{
    public int AccountID { get; set; }
    public int? CtrnUnprinted { get; set; }
    public int? CtrnUnsent { get; set; }
    public decimal? BalanceAmount { get; set; }
    public string? MostRecentNumber { get; set; }
    public int? LastTransactionID { get; set; }
    public int? Cstmt { get; set; }
}
