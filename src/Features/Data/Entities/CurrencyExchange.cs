/*
 * Dated rate between two currency IDs, with no ID of its own and an IsReversed flag.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class CurrencyExchange
{
    public int? FromCurrencyID { get; set; }
    public int? ToCurrencyID { get; set; }
    public double? Rate { get; set; }
    public DateTime Date { get; set; }
    public bool IsReversed { get; set; }
}
