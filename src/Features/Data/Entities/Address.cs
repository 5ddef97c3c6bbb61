/*
 * A plain data class with no logic: one settable property per column of an address row, every one
 * but ID nullable so a blank cell can stay null. Money97Data keeps these rows in its Addresses
 * list.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

/// <summary>
/// A postal and contact address, read from the Money 97 table ADDR.
/// </summary>
public class Address
{
    public int ID { get; set; }
    public int? AddressType { get; set; }
    public string? LastName { get; set; }
    public string? FirstName { get; set; }
    public string? MiddleName { get; set; }
    public string? Code { get; set; }
    public string? Email { get; set; }
    public string? Line1 { get; set; }
    public string? Line2 { get; set; }
    public string? Line3 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public int? ISOCountry { get; set; }
    public string? PostalCode { get; set; }
    public string? PhoneHome { get; set; }
    public string? PhoneWork { get; set; }
    public string? Fax { get; set; }
    public string? URL { get; set; }
    public string? FreeForm { get; set; }
}
