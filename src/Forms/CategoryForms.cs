/*
 * Two plain property bags for posted form values: one for a new category, one for a currency row.
 */
namespace LorsaLio.LocalMoney.Forms;

public class CreateCategoryFromEntryForm
{
    public string? Name { get; set; }
    public string? ParentName { get; set; }
    public bool IsRevenue { get; set; }
}
public class CurrencyRowForm
{
    public int ID { get; set; }
    public string? Name { get; set; }
    public string? IsoCode { get; set; }
}
