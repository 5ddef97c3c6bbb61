/*
 * Currency record with a required Name, optional locale and ISO fields, and raw FormatBytes.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Currency
{
    public int ID { get; set; }
    public string Name { get; set; } = null!;
    public int? LocaleId { get; set; }
    /// <summary>
    /// Written fully qualified because this file does not import System.Text.Json.Serialization.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public byte[]? FormatBytes { get; set; }
    public int? IsoId { get; set; }
    public string? IsoCode { get; set; }
}
