namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Editable payee fields as exchanged with the UI.
/// </summary>
public class PayeeEdit
{
    public int ID { get; set; }
    public string? Name { get; set; }
    public string? Alias { get; set; }
    public string? AccountNumber { get; set; }
    public string? BankName { get; set; }
    public string? Comment { get; set; }
    public bool IsHidden { get; set; }
}
