/*
 * Carries the values of an account edit form, the currencies it offers and an error message
 * together with the name of the field that message concerns.
 */
namespace LorsaLio.LocalMoney.ViewModels
{
    public class AccountEditViewModel
    {
        public string? PopupID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
        public string? AccountNumber { get; set; }
        public string? Comment { get; set; }
        public int? CurrencyID { get; set; }
        public DateTime? OpenDate { get; set; }
        public decimal InitialAmount { get; set; }
        public decimal? LimitAmount { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsClosed { get; set; }
        public DateTime? CloseDate { get; set; }
        public string? Error { get; set; }
        public string? InvalidField { get; set; }
        /// <summary>
        /// Candidates for CurrencyID; null until assigned, since it has no initializer.
        /// </summary>
        public IReadOnlyList<Features.Data.Entities.Currency> Currencies { get; set; }
    }
}
