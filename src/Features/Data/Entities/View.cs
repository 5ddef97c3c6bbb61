/*
 * Holds a view record: identifiers, flags, names and an index, with two raw byte arrays that this
 * class does not interpret.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class View
{
    public int ID { get; set; }
    public int? SortOrder { get; set; }
    public int? FltFlags { get; set; }
    public int? ClientID { get; set; }
    public int? PoolItemID { get; set; }
    public string? FullName { get; set; }
    public int? VariantType { get; set; }
    public byte[]? VarBytes { get; set; }
    public int? Cfc { get; set; }
    public string? Index { get; set; }
    public byte[]? ExBytes { get; set; }
}
