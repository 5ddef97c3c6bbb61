/*
 * Plain effect row: AccountID is required, while EventID and EffectLoanID are nullable integer
 * links that may be absent.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Effect
{
    public int ID { get; set; }
    public int? EventID { get; set; }
    public int? Effctt { get; set; }
    public double? TaxRate { get; set; }
    public decimal? SalaryAmount { get; set; }
    public int? EffectLoanID { get; set; }
    public int AccountID { get; set; }
}
