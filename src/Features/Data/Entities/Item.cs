/*
 * Plain item row made of nullable integer codes, the Name and Index strings and one byte array.
 * StatsBytes is held as raw bytes and is never read or interpreted by this class.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Item
{
    public int ID { get; set; }
    public int? ClientID { get; set; }
    public int? ListType { get; set; }
    public int? FieldType { get; set; }
    public int? FieldRole { get; set; }
    public string? Name { get; set; }
    public int? TblPool { get; set; }
    public int? TblPhys { get; set; }
    public int? IcolPhys { get; set; }
    public int? Match { get; set; }
    public int? TblFrom { get; set; }
    public int? IcolFrom { get; set; }
    public int? TblSrc { get; set; }
    public int? OptFlags { get; set; }
    public string? Index { get; set; }
    public byte[]? StatsBytes { get; set; }
}
