/*
 * Drives a bank statement import end to end through the gated client. The setup gives the account
 * Giro a hand-entered debit of 20 on 2026-03-02, plus a rule that maps statement names containing
 * ACME to the category Energy. A file that is not a statement is refused with a status message. A
 * camt.053 file is then previewed, cancelled, previewed again and imported with its first and
 * third rows ticked. Finally the same file inside a zip is previewed and imported once more, and
 * the account must still hold three transactions.
 */
using System.IO.Compression;
using System.Reflection;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

public class BankImportTests
{
    [Fact]
    public async Task ImportAStatementThenTheSameAgainFromAZip()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        var importer = app.Services.GetRequiredService<IBankStatementImportService>();
        await NewDocument(app, client);
        await AddAccount(client, "Giro");
        // Single holds because the fresh document has only this one account.
        var accountID = data.Accounts.Single().ID;
        Assert.True(data.TrySaveCategory(new CategoryEdit { Name = "Energy" }, out _, out _, out _));
        // Already in the account: the date and amount of the statement's second entry.
        Add(data, accountID, new DateTime(2026, 3, 2), "Shop", -20m);
        Assert.True(data.TrySaveImportRule(new ImportRuleEdit { SourceKind = ImportRuleSourceKind.StatementName, SearchText = "ACME",
            DestinationKind = ImportRuleDestinationKind.Category, DestinationCategory = "Energy" }, out _, out _, out _));

        // An HTML body under an .xml name: the extension alone does not get it into the preview.
        var bad = Path.Combine(app.Home, "bad.xml");
        File.WriteAllText(bad, "<html/>");
        app.Dialogs.Paths.Enqueue(bad);
        // The dialog hands back the bad path; the reply must not lead to the preview, and the
        // invalid-file text must be among the queued status messages instead.
        Assert.DoesNotContain("importpreview", await client.GetStringAsync("/transactions/import"));
        Assert.Contains(app.Services.GetRequiredService<IMultiLanguageService>().GetValue("transactions/importInvalid"), StatusMessages());

        var xml = Path.Combine(app.Home, "statement.xml");
        File.WriteAllText(xml, Statement(("R1", "2026-03-01", "50.00", "ACME Energy"), ("R2", "2026-03-02", "20.00", "Shop"), ("R3", "2026-03-03", "30.00", "Bakery")));
        app.Dialogs.Paths.Enqueue(xml);
        Assert.Contains("/transactions/importpreview", await client.GetStringAsync("/transactions/import"));
        // Row 1 (R2, DBIT 20.00 on 2026-03-02) pairs with the hand-entered -20 of that date by
        // date and amount; rows 0 and 2 are new.
        Assert.Equal([false, true, false], importer.GetPreview()!.Rows.Select(IsThere));
        // Row 0's statement name contains ACME, so the rule pre-fills Energy; it must appear on
        // the first render and still be there after the applyRules post.
        const string suggestion = "name=\"Rows[0].SuggestedCategory\" value=\"Energy\"";
        Assert.Contains(suggestion, await client.GetStringAsync("/transactions/importpreview"));
        Assert.Contains(suggestion, await (await client.PostAsync("/transactions/importpreview", Form(("Button", "applyRules")))).Content.ReadAsStringAsync());
        // Cancel discards the preview that the service holds between requests.
        await client.PostAsync("/transactions/importpreview", Form(("Button", "cancel")));
        Assert.Null(importer.GetPreview());

        // The same file again: only ticked rows are imported, so the hand entry plus rows 0 and 2
        // make three.
        app.Dialogs.Paths.Enqueue(xml);
        await client.GetAsync("/transactions/import");
        (await client.PostAsync("/transactions/importpreview", ImportForm())).EnsureSuccessStatusCode();
        Assert.Equal(3, Count(data, accountID));
        // Only Shop existed as a payee before; the Recipient posted for the ticked third row
        // created Bakery.
        Assert.Contains(data.GetPayees(), payee => data.GetPayeeName(payee.ID) == "Bakery");
        // A finished import clears the preview as well.
        Assert.Null(importer.GetPreview());

        // The using block disposes the archive before the import, and disposing writes the zip's
        // central directory; without it the file on disk would be incomplete.
        var zip = Path.Combine(app.Home, "statement.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            archive.CreateEntryFromFile(xml, "statement.xml");
        // The zip goes through the same import route, and its statement.xml entry yields the
        // three-row preview.
        app.Dialogs.Paths.Enqueue(zip);
        await client.GetAsync("/transactions/import");
        // The imported rows are found by their bank reference, the hand-entered one by date and amount.
        Assert.Equal([true, false, true], importer.GetPreview()!.Rows.Select(row => row.ExistingTransactionId.HasValue));
        // Every row now counts as already there, whether by reference or by date and amount.
        Assert.All(importer.GetPreview()!.Rows, row => Assert.True(IsThere(row)));
        (await client.PostAsync("/transactions/importpreview", ImportForm())).EnsureSuccessStatusCode();
        // The ticked rows already exist, so posting them again adds nothing and the count stays at
        // three.
        Assert.Equal(3, Count(data, accountID));
    }

    /// <summary>
    /// A row counts as present if it was linked to a stored transaction or merely shares a date and
    /// amount with one.
    /// </summary>
    private static bool IsThere(BankImportPreviewRow row) => row.ExistingTransactionId.HasValue || row.MatchesDateAndAmount;

    private static int Count(IDataService data, int accountID)
    {
        // Only the out total is read; the returned rows are discarded.
        data.GetFilteredAndSortedTransactions(accountID, TransactionsSort.DateAscending, new RegisterFilter(), 0, 0, out var total);
        return total;
    }

    /// <summary>The preview form as the dialog posts it with the first and third rows ticked.</summary>
    private static FormUrlEncodedContent ImportForm() => Form(("Button", "import"),
        ("Rows[0].Import", "true"), ("Rows[0].Recipient", "ACME Energy"), ("Rows[0].CategoryKind", "category"), ("Rows[0].Category", "Energy"),
        ("Rows[1].Import", "false"),
        ("Rows[2].Import", "true"), ("Rows[2].Recipient", "Bakery"), ("Rows[2].CategoryKind", "category"), ("Rows[2].Category", "Energy"));

    /// <summary>Adds a transaction in the category Energy, as a register row entered by hand would be.</summary>
    internal static void Add(IDataService data, int accountID, DateTime date, string recipient, decimal amount) =>
        Assert.Equal(1, data.ImportBankTransactions(accountID, [new BankImportCommit { BankReference = "hand " + recipient, Edit = new()
        {
            Date = date, RecipientName = recipient, CreatePayee = true, CategoryKind = "category", CategoryName = "Energy",
            Amount = amount, AmountSpecified = true, AmountValid = true
        } }]).Added);

    /// <summary>A camt.053 statement with one debit entry per (reference, date, amount, name).</summary>
    private static string Statement(params (string Reference, string Date, string Amount, string Name)[] entries) =>
        "<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt><Stmt>" + string.Concat(entries.Select(entry =>
            $"<Ntry><Amt Ccy=\"EUR\">{entry.Amount}</Amt><CdtDbtInd>DBIT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>{entry.Date}</Dt></BookgDt>" +
            $"<AcctSvcrRef>{entry.Reference}</AcctSvcrRef><AddtlNtryInf>{entry.Name}</AddtlNtryInf></Ntry>")) +
        "</Stmt></BkToCstmrStmt></Document>";

    /// <summary>The texts of the status messages queued so far (the status reply shows only the oldest).</summary>
    internal static IEnumerable<string> StatusMessages() =>
        ((List<Message>)typeof(StatusService).GetField("_messages", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Select(message => message.Text);
}
