/*
 * Plain provider record with no behaviour. Its many Mclsid properties are opaque strings and
 * AnonBytes is raw bytes; this class neither parses nor validates any of them. The bool flags
 * default to false, and every other field may be null.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Provider
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public int? AddressID { get; set; }
    public bool IsNotify { get; set; }
    public bool IsHidden { get; set; }
    public byte[]? AnonBytes { get; set; }
    public int? SvcSupportedFlags { get; set; }
    public string? MclsidNetConnect { get; set; }
    public string? MclsidServerCom { get; set; }
    public string? MclsidEnumButton { get; set; }
    public string? MclsidUserInterface { get; set; }
    public string? MclsidEncryption { get; set; }
    public string? MclsidCapPayMail { get; set; }
    public string? MclsidCapBankMail { get; set; }
    public string? MclsidCapAccount { get; set; }
    public string? MclsidCapPayment { get; set; }
    public string? MclsidCapFundsTransfer { get; set; }
    public string? MclsidCapInterbankTransfer { get; set; }
    public string? MclsidCapQuotes { get; set; }
    public string? MclsidCapStatement { get; set; }
    public string? MclsidValPayment { get; set; }
    public string? MclsidValFundsTransfer { get; set; }
    public string? MclsidValInterbankTransfer { get; set; }
    public bool IsIsXS { get; set; }
    /// <summary>
    /// Nullable, so an unset certificate-update date stays null instead of DateTime.MinValue.
    /// </summary>
    public DateTime? LastCertUpdateDate { get; set; }
    public bool IsCertUpdate { get; set; }
    public bool IsInternet { get; set; }
    public string? MclsidProvSession { get; set; }
    /// <summary>
    /// RasConnectoid and RasPhoneNum are plain strings, and this class enforces no format on them.
    /// </summary>
    public string? RasConnectoid { get; set; }
    public string? RasPhoneNum { get; set; }
}
