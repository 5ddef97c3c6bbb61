/*
 * Budget entry tying a decimal Amount to a CategoryID, with optional Plan and Month numbers.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class BudgetAmount
{
    public int ID { get; set; }
    public int CategoryID { get; set; }
    public decimal Amount { get; set; }
    public int? Plan { get; set; }
    public bool IsUnassigned { get; set; }
    public int? Month { get; set; }
}
