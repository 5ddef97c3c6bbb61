using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.ViewModels;

/// <summary>
/// Carries the add/edit popup state; ID 0 means a new account.
/// </summary>
public class AccountEditViewModel
{
    public string PopupID { get; set; } = string.Empty;
    public int ID { get; set; }

    public string Name { get; set; } = string.Empty;
    public string? Alias { get; set; }
    public string? AccountNumber { get; set; }
    public string? Comment { get; set; }
    public int CurrencyID { get; set; }
    public DateTime? OpenDate { get; set; }

    public decimal? InitialAmount { get; set; }
    public decimal? LimitAmount { get; set; }

    public bool IsFavorite { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseDate { get; set; }

    public IList<Currency> Currencies { get; set; } = new List<Currency>();

    /// <summary>
    /// Set only after a failed save; InvalidField names the field to highlight.
    /// </summary>
    public string? Error { get; set; }
    public string? InvalidField { get; set; }
}
