/*
 * Pairs an AccountID with a Number string plus optional service, bank and branch fields.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class AccountMapping
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public int? ServiceID { get; set; }
    /// <summary>
    /// null! only silences nullable warnings, so a new instance still holds null here until
    /// assigned.
    /// </summary>
    public string Number { get; set; } = null!;
    public string? BankId { get; set; }
    public string? BranchId { get; set; }
    public string? IntlChkSum { get; set; }
}
