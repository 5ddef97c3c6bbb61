/*
 * Plain lot row that links buy and sell transactions through nullable IDs. Quantity is a double,
 * and AccountID is the only required link.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Lot
{
    public int ID { get; set; }
    public int? BuyTransactionID { get; set; }
    public int? SellTransactionID { get; set; }
    public double? Quantity { get; set; }
    public int AccountID { get; set; }
    public int? SecurityID { get; set; }
    public DateTime? BuyDate { get; set; }
    public DateTime? SellDate { get; set; }
}
