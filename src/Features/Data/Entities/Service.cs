/*
 * Plain online-service record for an account. AccountID is required and ProviderID may be null.
 * The current, old and pending flags are three separate nullable ints.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Service
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public int? ProviderID { get; set; }
    public int? SvcCurrentFlags { get; set; }
    public int? SvcOldFlags { get; set; }
    public int? SvcPendingFlags { get; set; }
    public bool IsNotify { get; set; }
    public bool IsNew { get; set; }
    /// <summary>
    /// AnonAcctBytes is stored as raw bytes, and this class never reads or interprets it.
    /// </summary>
    public byte[]? AnonAcctBytes { get; set; }
    public decimal? LastStmtAmount { get; set; }
    public DateTime? LastStmtDownDate { get; set; }
    public int? OnlineAccountType { get; set; }
    public string? AcctNumAlias { get; set; }
    public string? BankId { get; set; }
    public string? BranchId { get; set; }
    public string? BrokerId { get; set; }
    public string? IntlChkSum { get; set; }
}
