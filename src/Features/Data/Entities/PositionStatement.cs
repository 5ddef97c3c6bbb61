/*
 * Plain position row tied to an account by AccountID. The security is described by UIDType, UID,
 * Symbol and FullName strings rather than a SecurityID link, and IsProcessed defaults to false.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class PositionStatement
{
    public int ID { get; set; }
    public int AccountID { get; set; }
    public string? UIDType { get; set; }
    public string? UID { get; set; }
    public string? FullName { get; set; }
    public string? Symbol { get; set; }
    public double? UnitPrice { get; set; }
    public int? SecurityType { get; set; }
    public double? Quantity { get; set; }
    public decimal? ParAmount { get; set; }
    public DateTime? MaturityDate { get; set; }
    public bool IsProcessed { get; set; }
}
