/*
 * Holds a worksheet's names, hidden flag, optional type and an uninterpreted byte array.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Worksheet
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public string? Alias { get; set; }
    public bool IsHidden { get; set; }
    public int? Type { get; set; }
    public byte[]? PrivateBytes { get; set; }
}
