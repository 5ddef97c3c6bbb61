/*
 * Plain holder for one currency's editable name and ISO code.
 */
namespace LorsaLio.LocalMoney.Features.Data;

public class CurrencyEdit
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string IsoCode { get; set; }
}
