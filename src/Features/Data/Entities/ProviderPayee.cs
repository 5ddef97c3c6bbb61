/*
 * Plain link record that ties a payee to a provider and a financial institution through nullable
 * integer IDs. PayID and PayListId are kept as strings, and AnonBytes as raw bytes.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class ProviderPayee
{
    public int ID { get; set; }
    public int? ProviderID { get; set; }
    public int? PayeeID { get; set; }
    public int? FinancialInstitutionID { get; set; }
    public int? AddressID { get; set; }
    public bool IsNotify { get; set; }
    public bool IsNew { get; set; }
    public string? PayID { get; set; }
    public int? CdayToPayPre { get; set; }
    public int? CdayToPayPost { get; set; }
    public byte[]? AnonBytes { get; set; }
    public string? PayListId { get; set; }
    public int? PaymentType { get; set; }
}
