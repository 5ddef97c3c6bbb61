/*
 * Decides whether a register transaction passes each column filter: category and purpose by text
 * search, payment and deposit by amount bounds. A null filter, or one whose text is blank or that
 * is not active, lets every transaction through. The category test collects candidate texts into a
 * list and succeeds on the first one that contains the filter text. The payment and deposit tests
 * first split transactions by sign, then share one bounds check.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data
{
	public partial class DataService : IDataService
	{
		/// <summary>
		/// The category column can match the transaction's category, any split's category, the
		/// split label from the language service, the linked account name, or the transfer text
		/// built from that name.
		/// </summary>
		private bool MatchesCategory(Transaction transaction, RegisterColumnFilter filter)
		{
			if (filter == null || string.IsNullOrWhiteSpace(filter.Text)) return true;
			var haystacks = new List<string>();
			AddHaystack(haystacks, FormatCategoryName(transaction.CategoryID, true));
			if (transaction.Splits != null)
			{
				foreach (var split in transaction.Splits) AddHaystack(haystacks, FormatCategoryName(split.CategoryID, true));
				if (transaction.Splits.Count > 0) AddHaystack(haystacks, _multiLanguageService.GetValue("transactions/split"));
			}
			var linkedAccount = FormatAccountNameUnlocked(transaction.LinkedAccountID);
			if (linkedAccount != null)
			{
				AddHaystack(haystacks, linkedAccount);
				// A positive amount reads as a transfer from the linked account; zero or a
				// negative amount reads as a transfer to it.
				string transferKey = transaction.Amount > 0 ? "transactions/transferFrom" : "transactions/transferTo";
				AddHaystack(haystacks, _multiLanguageService.GetValue(transferKey, linkedAccount));
			}
			foreach (var haystack in haystacks)
			{
				if (ContainsText(filter.Text, haystack)) return true;
			}
			return false;
		}
		private static bool MatchesPurpose(Transaction transaction, RegisterColumnFilter filter)
		{
			if (filter == null || string.IsNullOrWhiteSpace(filter.Text)) return true;
			var purpose = RegisterText.Purpose(transaction);
			return ContainsText(filter.Text, purpose);
		}
		private static bool MatchesPayment(Transaction transaction, RegisterColumnFilter filter)
		{
			if (filter == null || !filter.IsActive) return true;
			// Zero amounts get past this check and are compared as 0, so they count as payments
			// and never as deposits. For example, -25.00 is checked against the bounds as 25.00.
			if (transaction.Amount > 0) return false;
			return MatchesAmount(-transaction.Amount, filter);
		}
		private static bool MatchesDeposit(Transaction transaction, RegisterColumnFilter filter)
		{
			if (filter == null || !filter.IsActive) return true;
			if (transaction.Amount <= 0) return false;
			return MatchesAmount(transaction.Amount, filter);
		}
		/// <summary>
		/// Every bound that is set must hold, and both ends are inclusive. For example, From 10 and
		/// To 30 accept 10, 25 and 30 but reject 30.01.
		/// </summary>
		private static bool MatchesAmount(decimal amount, RegisterColumnFilter filter)
		{
			if (filter.ExactNumber.HasValue)
			{
				if (amount != filter.ExactNumber.Value) return false;
			}
			if (filter.FromNumber.HasValue)
			{
				if (amount < filter.FromNumber.Value) return false;
			}
			if (filter.ToNumber.HasValue)
			{
				if (amount > filter.ToNumber.Value) return false;
			}
			return true;
		}
		private static bool ContainsText(string needle, string haystack)
		{
			if (string.IsNullOrWhiteSpace(needle)) return true;
			if (string.IsNullOrEmpty(haystack)) return false;
			// The needle is trimmed but the haystack is not, and case is ignored under the current
			// culture.
			return haystack.IndexOf(needle.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
		}
		private static void AddHaystack(List<string> haystacks, string? value)
		{
			if (!string.IsNullOrWhiteSpace(value)) haystacks.Add(value);
		}
		private sealed class PreparedCurrency
		{
			public int Index { get; set; }
			public int ID { get; set; }
			public string Name { get; set; }
			public string IsoCode { get; set; }
		}
		private sealed class PreparedCategoryKind
		{
			public string Kind { get; set; }
			public int CategoryID { get; set; }
			public int? LinkedAccountID { get; set; }
			public List<Split> Splits { get; set; }
		}
	}
}
