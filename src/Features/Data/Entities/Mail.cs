/*
 * Plain mail record. AccountID and TransactionID are non-nullable ints that default to 0, while
 * FinancialInstitutionID may be null.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Mail
{
    public int ID { get; set; }
    public int? MailType { get; set; }
    public bool IsToFi { get; set; }
    public int? OnlineStatus { get; set; }
    /// <summary>
    /// To and From are free-form strings, not IDs.
    /// </summary>
    public string? To { get; set; }
    public string? From { get; set; }
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public int AccountID { get; set; }
    public int TransactionID { get; set; }
    public int? FinancialInstitutionID { get; set; }
}
