/*
 * Holds the whole contents of one accounts document: its settings, a schema version and one list
 * per kind of record, from accounts and categories to securities, transactions and recurring
 * transactions. Every list starts empty, but the setters accept null, so code that fills the
 * object from outside should call EnsureLists before reading it. EnsureLists only replaces missing
 * members and leaves any existing list or settings object untouched.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data
{
	public class FinanceData
	{
		/// <summary>
		/// Fixed at 13 and separate from SchemaVersion, which is 0 on a new instance until it is
		/// assigned.
		/// </summary>
		public const int CurrentSchemaVersion = 13;
		public int SchemaVersion { get; set; }
		/// <summary>
		/// Null until assigned; EnsureLists supplies a DocumentSettings with its default values.
		/// </summary>
		public DocumentSettings? Settings { get; set; }
		public List<Entities.Account> Accounts { get; set; } = new List<Entities.Account>();
		public List<Address> Addresses { get; set; } = new List<Address>();
		public List<BudgetAmount> BudgetAmounts { get; set; } = new List<BudgetAmount>();
		public List<Category> Categories { get; set; } = new List<Category>();
		public List<CategoryType> CategoryTypes { get; set; } = new List<CategoryType>();
		public List<Currency> Currencies { get; set; } = new List<Currency>();
		public List<CurrencyExchange> CurrencyExchanges { get; set; } = new List<CurrencyExchange>();
		public List<FinancialInstitution> FinancialInstitutions { get; set; } = new List<FinancialInstitution>();
		public List<Lot> Lots { get; set; } = new List<Lot>();
		public List<Payee> Payees { get; set; } = new List<Payee>();
		public List<Entities.ImportRule> ImportRules { get; set; } = new List<Entities.ImportRule>();
		public List<PortfolioRecord> PortfolioRecords { get; set; } = new List<PortfolioRecord>();
		public List<PositionStatement> PositionStatements { get; set; } = new List<PositionStatement>();
		public List<Security> Securities { get; set; } = new List<Security>();
		public List<SecuritySplit> SecuritySplits { get; set; } = new List<SecuritySplit>();
		public List<SecurityPrice> SecurityPrices { get; set; } = new List<SecurityPrice>();
		public List<Transaction> Transactions { get; set; } = new List<Transaction>();
		/// <summary>
		/// Uses the same Transaction entity as Transactions but is kept in a separate list.
		/// </summary>
		public List<Transaction> RecurringTransactions { get; set; } = new List<Transaction>();

		/// <summary>
		/// A second call changes nothing, since each member is replaced only when it is null.
		/// </summary>
		public void EnsureLists()
		{
			if (Settings == null) Settings = new DocumentSettings();
			if (Accounts == null) Accounts = new List<Entities.Account>();
			if (Addresses == null) Addresses = new List<Address>();
			if (BudgetAmounts == null) BudgetAmounts = new List<BudgetAmount>();
			if (Categories == null) Categories = new List<Category>();
			if (CategoryTypes == null) CategoryTypes = new List<CategoryType>();
			if (Currencies == null) Currencies = new List<Currency>();
			if (CurrencyExchanges == null) CurrencyExchanges = new List<CurrencyExchange>();
			if (FinancialInstitutions == null) FinancialInstitutions = new List<FinancialInstitution>();
			if (Lots == null) Lots = new List<Lot>();
			if (Payees == null) Payees = new List<Payee>();
			if (ImportRules == null) ImportRules = new List<Entities.ImportRule>();
			if (PortfolioRecords == null) PortfolioRecords = new List<PortfolioRecord>();
			if (PositionStatements == null) PositionStatements = new List<PositionStatement>();
			if (Securities == null) Securities = new List<Security>();
			if (SecuritySplits == null) SecuritySplits = new List<SecuritySplit>();
			if (SecurityPrices == null) SecurityPrices = new List<SecurityPrice>();
			if (Transactions == null) Transactions = new List<Transaction>();
			if (RecurringTransactions == null) RecurringTransactions = new List<Transaction>();
		}
	}
}
