/*
 * Value row for a client: a row may fill any of Val, ValAmount, ValDate, ValBytes or DblVal, all
 * nullable, next to DataId and OffsetType.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class ClientData
{
    public int ID { get; set; }
    public int? ClientID { get; set; }
    public int? DataId { get; set; }
    public int? OffsetType { get; set; }
    public int? Val { get; set; }
    public decimal? ValAmount { get; set; }
    public DateTime? ValDate { get; set; }
    public byte[]? ValBytes { get; set; }
    public double? DblVal { get; set; }
}
