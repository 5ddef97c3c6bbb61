/*
 * Plain record pairing a provider with a financial institution through nullable ProviderID and
 * FinancialInstitutionID links. It also holds settings, sync tokens and certificate data for that
 * pairing. It has no behaviour: every field is a public settable property, the bools default to
 * false and the rest may be null.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class ProviderFinancialInstitution
{
    public int ID { get; set; }
    public int? ProviderID { get; set; }
    public int? FinancialInstitutionID { get; set; }
    public string? BdsProvGuid { get; set; }
    public bool IsCallInProgress { get; set; }
    public int? AddressID { get; set; }
    public string? ProvBankId { get; set; }
    public bool IsNotify { get; set; }
    public string? ProvUserId { get; set; }
    public DateTime? LastCallDate { get; set; }
    public int? SvcSelectedFlags { get; set; }
    public int? Olsetup { get; set; }
    public string? ProvIniPath { get; set; }
    /// <summary>
    /// PayeeSyncToken, MailSyncToken and PmtMailSyncToken are separate strings, so each can change
    /// without affecting the others.
    /// </summary>
    public string? PayeeSyncToken { get; set; }
    public string? MailSyncToken { get; set; }
    public DateTime? LastAcctUpDate { get; set; }
    public bool IsStandAloneBillpay { get; set; }
    public bool IsPinChg { get; set; }
    public string? FileId { get; set; }
    public string? SessId { get; set; }
    public int? Encryption { get; set; }
    /// <summary>
    /// The capability and selected-service flag values are nullable ints, and this class does not
    /// interpret their bits.
    /// </summary>
    public int? ProvCapFlags { get; set; }
    public int? BankCapFlags { get; set; }
    public int? PmtCapFlags { get; set; }
    public int? InvCapFlags { get; set; }
    /// <summary>
    /// PinMinCount and PinMaxCount are independent nullable ints, and this class does not compare
    /// them.
    /// </summary>
    public int? PinMinCount { get; set; }
    public int? PinMaxCount { get; set; }
    public int? DfltDaysWithCount { get; set; }
    public int? DfltDaysToPayCount { get; set; }
    public int? IntraDfltDaysWithCount { get; set; }
    public int? IntraDfltDaysToPayCount { get; set; }
    public int? XferDfltDaysWithCount { get; set; }
    public int? XferDfltDaysToPayCount { get; set; }
    public int? IdDfltDaysWithCount { get; set; }
    public int? IdDfltDaysToPayCount { get; set; }
    public string? FiURL { get; set; }
    public string? ShortName { get; set; }
    public string? InfoHtmlPath { get; set; }
    public string? SignupURL { get; set; }
    public string? SetupFileURL { get; set; }
    public string? PmtMailSyncToken { get; set; }
    public string? Tan { get; set; }
    public string? FileUID { get; set; }
    /// <summary>
    /// The send and receive file backups are raw byte arrays, held whole in memory once loaded.
    /// </summary>
    public byte[]? SendFileBackupBytes { get; set; }
    public byte[]? ReceiveFileBackupBytes { get; set; }
    /// <summary>
    /// There are two certificate slots, each pairing raw bytes with a serial-number string and an
    /// issuer string, and the slots are independent of each other.
    /// </summary>
    public byte[]? Cert1Bytes { get; set; }
    public string? CertSN1 { get; set; }
    public string? CertIssuer1 { get; set; }
    public byte[]? Cert2Bytes { get; set; }
    public string? CertSN2 { get; set; }
    public string? CertIssuer2 { get; set; }
    public string? BrokerId { get; set; }
}
