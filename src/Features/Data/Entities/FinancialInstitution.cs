/*
 * Plain institution record with no behaviour. Its strings, such as URLs and logo paths, are kept
 * exactly as given, and its bool flags default to false when unset.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class FinancialInstitution
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    /// <summary>
    /// AddressID and AddressIDPOL are separate nullable integer links, so either one can be null
    /// without the other.
    /// </summary>
    public int? AddressID { get; set; }
    public int? SvcSupportedFlags { get; set; }
    public bool IsHidden { get; set; }
    public string? Comment { get; set; }
    public string? BdsId { get; set; }
    public int? InstitutionType { get; set; }
    public string? BdsLookup { get; set; }
    public bool IsOEMDisabled { get; set; }
    public string? ActiveStmtURL { get; set; }
    public string? LogoLPath { get; set; }
    public string? LogoSPath { get; set; }
    public string? BankAdPath { get; set; }
    public string? BankAdURL { get; set; }
    public DateTime? LastBdsUpdateDate { get; set; }
    public bool IsBdsUpdate { get; set; }
    public string? TradingURL { get; set; }
    public int? AddressIDPOL { get; set; }
    public string? NewsURL { get; set; }
}
