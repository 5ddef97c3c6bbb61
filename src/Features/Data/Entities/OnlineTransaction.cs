/*
 * Plain online-payment detail that carries TransactionID instead of an ID of its own.
 * ParentOnlinePaymentModelTransactionID is a nullable int link to another transaction.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class OnlineTransaction
{
    public int TransactionID { get; set; }
    public int? CpmtsOL { get; set; }
    public DateTime? DueToBillerDate { get; set; }
    public DateTime? SentByOLPDate { get; set; }
    public string? ProvId { get; set; }
    public string? ApayModelId { get; set; }
    public int? ParentOnlinePaymentModelTransactionID { get; set; }
    public string? ClientId { get; set; }
}
