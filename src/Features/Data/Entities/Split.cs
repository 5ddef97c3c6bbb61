/*
 * Plain split line with an integer Index, a required CategoryID and a decimal Amount; PayeeID may
 * be null.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Split
{
    public int ID { get; set; }
    public int Index { get; set; }
    public int CategoryID { get; set; }
    public int? PayeeID { get; set; }
    public decimal Amount { get; set; }
    public string? Purpose { get; set; }
}
