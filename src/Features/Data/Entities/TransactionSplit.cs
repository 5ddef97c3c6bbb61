/*
 * Relates a transaction to its parent transaction, with an optional position.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class TransactionSplit
{
    public int TransactionID { get; set; }
    public int ParentTransactionID { get; set; }
    public int? SplitIndex { get; set; }
}
