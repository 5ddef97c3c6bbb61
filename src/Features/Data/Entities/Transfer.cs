/*
 * Pairs a transaction with its linked transaction by their two IDs.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Transfer
{
    public int FromTransactionID { get; set; }
    public int LinkedTransactionID { get; set; }
}
