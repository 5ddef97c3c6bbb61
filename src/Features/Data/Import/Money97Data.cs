/*
 * A container with one list per Money 97 table and no logic besides EnsureLists. The element type
 * of each list ties it to the entity class its rows become, so a table's rows land in the property
 * of matching type. Every list starts empty, and EnsureLists restores an empty list wherever a
 * property was later set to null, so code reading the container can enumerate all lists without
 * null checks.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// The rows of a Money 97 file, one list per table of Money97Names.Collections; the importer fills
/// them by reflection and the transformer copies them into the document.
/// </summary>
public class Money97Data
{
    /// <summary>
    /// Each list starts empty, so a table that yields no rows still leaves an empty list, not null.
    /// </summary>
    public List<Account> Accounts { get; set; } = new();
    public List<Address> Addresses { get; set; } = new();
    public List<Advice> AdviceItems { get; set; } = new();
    public List<AdviceSummary> AdviceSummaries { get; set; } = new();
    public List<BudgetAmount> BudgetAmounts { get; set; } = new();
    public List<Category> Categories { get; set; } = new();
    public List<Client> Clients { get; set; } = new();
    public List<ClientData> ClientDataRows { get; set; } = new();
    public List<Criterion> Criteria { get; set; } = new();
    public List<Currency> Currencies { get; set; } = new();
    public List<CurrencyExchange> CurrencyExchanges { get; set; } = new();
    public List<CategoryType> CategoryTypes { get; set; } = new();
    public List<DocumentHeader> DocumentHeaders { get; set; } = new();
    public List<Effect> Effects { get; set; } = new();
    public List<EffectLoan> EffectLoans { get; set; } = new();
    public List<Event> Events { get; set; } = new();
    public List<FinancialInstitution> FinancialInstitutions { get; set; } = new();
    public List<InventoryItem> InventoryItems { get; set; } = new();
    public List<Item> Items { get; set; } = new();
    public List<Lot> Lots { get; set; } = new();
    public List<Mail> Mails { get; set; } = new();
    public List<Payee> Payees { get; set; } = new();
    public List<Person> People { get; set; } = new();
    public List<PortfolioRecord> PortfolioRecords { get; set; } = new();
    public List<PositionStatement> PositionStatements { get; set; } = new();
    public List<Provider> Providers { get; set; } = new();
    public List<ProviderFinancialInstitution> ProviderFinancialInstitutions { get; set; } = new();
    public List<ProviderPayee> ProviderPayees { get; set; } = new();
    public List<CustomReport> CustomReports { get; set; } = new();
    public List<Security> Securities { get; set; } = new();
    public List<SecuritySplit> SecuritySplits { get; set; } = new();
    public List<StandardIndustrialClassification> StandardIndustrialClassifications { get; set; } = new();
    public List<SecurityPrice> SecurityPrices { get; set; } = new();
    public List<ScenarioRate> ScenarioRates { get; set; } = new();
    public List<ScenarioRateSet> ScenarioRateSets { get; set; } = new();
    public List<Statement> Statements { get; set; } = new();
    public List<Service> Services { get; set; } = new();
    public List<TaxRate> TaxRates { get; set; } = new();
    public List<Transaction> Transactions { get; set; } = new();
    public List<InvestmentTransaction> InvestmentTransactions { get; set; } = new();
    public List<OnlineTransaction> OnlineTransactions { get; set; } = new();
    public List<TransactionSplit> TransactionSplits { get; set; } = new();
    public List<Transfer> Transfers { get; set; } = new();
    public List<View> Views { get; set; } = new();
    public List<Worksheet> Worksheets { get; set; } = new();
    public List<AccountExtra> AccountExtras { get; set; } = new();
    /// <summary>
    /// Each of the 47 properties has a matching line in EnsureLists, in the same order; a list
    /// added here needs its line there as well.
    /// </summary>
    public List<AccountMapping> AccountMappings { get; set; } = new();

    /// <summary>
    /// Gives every list that was set to null an empty list again.
    /// </summary>
    public void EnsureLists()
    {
        // Replaces only lists that are null; a list that holds rows, or is empty but present,
        // keeps its instance. Calling it after the lists were filled lets later steps treat every
        // table alike, whether it was read or not.
        Accounts ??= new();
        Addresses ??= new();
        AdviceItems ??= new();
        AdviceSummaries ??= new();
        BudgetAmounts ??= new();
        Categories ??= new();
        Clients ??= new();
        ClientDataRows ??= new();
        Criteria ??= new();
        Currencies ??= new();
        CurrencyExchanges ??= new();
        CategoryTypes ??= new();
        DocumentHeaders ??= new();
        Effects ??= new();
        EffectLoans ??= new();
        Events ??= new();
        FinancialInstitutions ??= new();
        InventoryItems ??= new();
        Items ??= new();
        Lots ??= new();
        Mails ??= new();
        Payees ??= new();
        People ??= new();
        PortfolioRecords ??= new();
        PositionStatements ??= new();
        Providers ??= new();
        ProviderFinancialInstitutions ??= new();
        ProviderPayees ??= new();
        CustomReports ??= new();
        Securities ??= new();
        SecuritySplits ??= new();
        StandardIndustrialClassifications ??= new();
        SecurityPrices ??= new();
        ScenarioRates ??= new();
        ScenarioRateSets ??= new();
        Statements ??= new();
        Services ??= new();
        TaxRates ??= new();
        Transactions ??= new();
        InvestmentTransactions ??= new();
        OnlineTransactions ??= new();
        TransactionSplits ??= new();
        Transfers ??= new();
        Views ??= new();
        Worksheets ??= new();
        AccountExtras ??= new();
        // The last line matches the last property above, so a property missing from this block
        // shows up when both are compared line by line.
        AccountMappings ??= new();
    }
}
