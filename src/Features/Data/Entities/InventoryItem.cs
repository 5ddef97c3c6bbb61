/*
 * Plain inventory entry with no behaviour. CyPrice, CyReplace and CyValue are nullable decimals.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class InventoryItem
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public string? Alias { get; set; }
    public bool IsHidden { get; set; }
    public string? Location { get; set; }
    public string? Make { get; set; }
    public string? Serial { get; set; }
    public string? Store { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Date is non-nullable, so an item created without setting it holds DateTime.MinValue rather
    /// than null.
    /// </summary>
    public DateTime Date { get; set; }
    public decimal? CyPrice { get; set; }
    public decimal? CyReplace { get; set; }
    public decimal? CyValue { get; set; }
    public int? Type { get; set; }
}
