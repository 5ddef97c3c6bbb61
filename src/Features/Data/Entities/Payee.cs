/*
 * Plain payee record with no behaviour. AccountNumber, BankId and BranchId are strings, so leading
 * zeros are kept.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Payee
{
    public int ID { get; set; }
    /// <summary>
    /// ParentPayeeID is nullable, so a payee with no parent stores null rather than 0.
    /// </summary>
    public int? ParentPayeeID { get; set; }
    public int? AddressID { get; set; }
    public string? Comment { get; set; }
    public bool IsHidden { get; set; }
    public string? Alias { get; set; }
    public string? FullName { get; set; }
    public string? AccountNumber { get; set; }
    public string? BankId { get; set; }
    public string? BranchId { get; set; }
    public string? UserAcctAtPay { get; set; }
    public string? IntlChkSum { get; set; }
    public string? BankName { get; set; }
}
