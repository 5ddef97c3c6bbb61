/*
 * Plain investment detail tied to a transaction by TransactionID, with Price and Quantity as
 * doubles and CommissionAmount as a decimal.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class InvestmentTransaction
{
    /// <summary>
    /// System.Text.Json leaves TransactionID out of written JSON when it is 0; for example, a new
    /// object with TransactionID still at 0 serializes without this field.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int TransactionID { get; set; }
    public double? Price { get; set; }
    public double? Quantity { get; set; }
    public decimal? CommissionAmount { get; set; }
    public bool IsFractional { get; set; }
    public int? LotType { get; set; }
}
