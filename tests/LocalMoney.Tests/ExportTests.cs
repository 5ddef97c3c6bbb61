/*
 * Exports the register and the import rules through the pages and reads the files back. The
 * register test filters Giro to payments of at least 25, which hides Shop's 20, then checks the
 * CSV header and rows and the XLSX values. The rules test exports, deletes and reimports the rules
 * in both formats and compares them. The last test feeds in a CSV with an unknown category ID and
 * expects the whole import to be refused, with the file row named.
 */
using System.Globalization;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Export;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

public class ExportTests
{
    [Fact]
    public async Task ExportTheFilteredRegisterToCsvAndXlsx()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        await NewDocument(app, client);
        await AddAccount(client, "Giro", "1000");
        var accountID = data.Accounts.Single().ID;
        Assert.True(data.TrySaveCategory(new CategoryEdit { Name = "Energy" }, out _, out _, out _));
        foreach (var (day, name, amount) in new[] { (1, "ACME", -50m), (2, "Shop", -20m), (3, "Bakery", -30m) })
            BankImportTests.Add(data, accountID, new DateTime(2026, 3, day), name, amount);
        app.Services.GetRequiredService<IRegisterFilterService>()
            .SetColumn(data.CurrentPath, accountID, RegisterFilterColumns.Payment, new RegisterColumnFilter { FromNumber = 25m });

        // The dialog answer has no extension; the file is read back as giro.csv.
        app.Dialogs.Paths.Enqueue(Path.Combine(app.Home, "giro"));
        await client.GetAsync("/transactions/export?format=csv");
        var csv = SpreadsheetFile.ReadCsv(Path.Combine(app.Home, "giro.csv"));
        Assert.Equal(app.Services.GetRequiredService<IMultiLanguageService>().GetValue("transactions/balance"), csv[0][6]);
        // Shop's 20 falls below the filter's 25, and the remaining rows come newest first.
        Assert.Equal(["Bakery", "ACME"], csv.Skip(1).Select(row => row[1]));

        app.Dialogs.Paths.Enqueue(Path.Combine(app.Home, "giro.xlsx"));
        await client.GetAsync("/transactions/export?format=xlsx");
        // The running balance starts at 1000: ACME -50 gives 950, Shop -20 gives 930 and Bakery
        // -30 gives 900. The hidden Shop row therefore still counts in the balances shown, and
        // payments are written as positive numbers.
        var xlsx = SpreadsheetFile.ReadXlsx(Path.Combine(app.Home, "giro.xlsx"));
        // Dates are serial day numbers (2026-03-03 is 46084); the balance is the register's running balance.
        Assert.Equal([("46084", "Bakery", "Energy", 30m, 900m), ("46082", "ACME", "Energy", 50m, 950m)],
            xlsx.Skip(1).Select(row => (row[0], row[1], row[2], Number(row[4]), Number(row[6]))));
    }

    [Theory]
    [InlineData("csv")]
    [InlineData("xlsx")]
    public async Task ExportTheImportRulesAndImportThemBack(string format)
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = await Prepare(app, client);
        Assert.True(data.TrySavePayee(new PayeeEdit { Name = "ACME Energy" }, out _, out _, out _));
        Assert.True(data.TrySaveImportRule(new ImportRuleEdit { SourceKind = ImportRuleSourceKind.Purpose, SearchText = "Invoice", DestinationKind = ImportRuleDestinationKind.Category, DestinationCategory = "Food" }, out _, out _, out _));
        Assert.True(data.TrySaveImportRule(new ImportRuleEdit { SourceKind = ImportRuleSourceKind.StatementName, SearchText = "ACME", DestinationKind = ImportRuleDestinationKind.Recipient, DestinationRecipient = "ACME Energy" }, out _, out _, out _));
        // This snapshot is taken before the export and compared after the rules are deleted and
        // read back.
        var rules = Describe(data.GetImportRules());

        var path = Path.Combine(app.Home, "rules." + format);
        app.Dialogs.Paths.Enqueue(path);
        await client.GetAsync("/importrules/export?format=" + format);
        // Every rule is deleted, so the import must recreate all of them.
        foreach (var rule in data.GetImportRules())
            data.TryDeleteImportRule(rule.ID);
        app.Dialogs.Paths.Enqueue(path);
        await client.GetAsync("/importrules/import?format=" + format);
        Assert.Equal(rules, Describe(data.GetImportRules()));
    }

    [Fact]
    public async Task AnUnknownCategoryIsReportedWithItsFileRow()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = await Prepare(app, client);
        var food = data.GetCategoryListRows().Single(row => row.Name == "Food").ID;
        var path = Path.Combine(app.Home, "rules.csv");
        // A header plus two rules: file row 2 points to Food, and row 3 points to category 999,
        // which does not exist.
        File.WriteAllText(path, "SortOrder;SourceKind;DestinationKind;SearchText;SourceCategoryID;SourcePayeeID;DestinationCategoryID;DestinationPayeeID;DestinationAccountID\n" +
            $"1;Purpose;Category;Invoice;;;{food};;\n2;Purpose;Category;Rent;;;999;;\n");

        app.Dialogs.Paths.Enqueue(path);
        await client.GetAsync("/importrules/import?format=csv");
        // The message names file row 3, counting the header as row 1, and the valid first rule is
        // not imported either.
        Assert.Contains(app.Services.GetRequiredService<IMultiLanguageService>().GetValue("importRules/import/categoryUnknown", "3"), BankImportTests.StatusMessages());
        Assert.Empty(data.GetImportRules());
    }

    /// <summary>
    /// Spreadsheet cells come back as text in invariant format.
    /// </summary>
    private static decimal Number(string text) => decimal.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// The rules' own IDs and sort order are left out, so only their content is compared.
    /// </summary>
    private static List<(ImportRuleSourceKind, ImportRuleDestinationKind, string?, int?, int?)> Describe(IEnumerable<ImportRule> rules) =>
        rules.Select(rule => (rule.SourceKind, rule.DestinationKind, rule.SearchText, rule.DestinationCategoryID, rule.DestinationPayeeID)).ToList();
}
