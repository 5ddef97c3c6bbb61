/*
 * Imports the Money 97 sample through the same routes the page uses, then checks the resulting
 * document directly through the data service. The first queued dialog path is the sample and the
 * second is the target document. The import route answers with a password popup, and posting the
 * skip button finishes the import without a password. The assertions compare accounts, balances,
 * payees, categories, splits, transfers and one recurring payment against values known from the
 * sample.
 */
using System.Net.Http.Json;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

/// <summary>
/// The Money 97 import of Data/money97-sample.mny.
/// </summary>
public class Money97Tests
{
    private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "Data", "money97-sample.mny");

    [Fact]
    public async Task ImportCreatesTheDocumentWithAccountsTransactionsAndBalances()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var target = Path.Combine(app.Home, "imported.lmoney");
        app.Dialogs.Paths.Enqueue(Sample);
        app.Dialogs.Paths.Enqueue(target);

        var status = await client.GetFromJsonAsync<StatusViewModel>("/documents/import");
        Assert.StartsWith("/documents/password?mode=Import", status!.PopupUrl);
        await client.PostAsync("/documents/password", Form(("Mode", "Import"), ("Path", target), ("SourcePath", Sample), ("Button", "skip")));

        var data = app.Services.GetRequiredService<IDataService>();
        Assert.Equal(target, data.CurrentPath);
        Assert.True(File.Exists(target));
        Assert.Equal(["Checking Account", "Savings Account", "US Travel Account"], data.Accounts.OrderBy(a => a.ID).Select(a => a.Name));
        Assert.Equal([1500m, 5000m, 300m], data.Accounts.OrderBy(a => a.ID).Select(a => a.InitialAmount));
        var travel = data.GetAccount(3);
        Assert.True(travel.IsClosed);
        Assert.Equal("USD", data.GetCurrencyCode(travel.CurrencyID));
        // The closed travel account starts at 300 and ends at 0 with one transaction, so that
        // single entry takes the full 300 out.
        Assert.Equal(new Dictionary<int, decimal> { [1] = 3365.10m, [2] = 5512.50m, [3] = 0m }, data.GetBalancesAsOf(new DateTime(2030, 1, 1)));
        Assert.Equal([8, 2, 1], new[] { 1, 2, 3 }.Select(data.GetTransactionCount));

        Assert.Equal(["Acme Corp", "City Apartments Ltd", "City Power & Light", "FreshMart"], data.GetPayees().Select(p => p.FullName).Order());
        Assert.Equal("Food : Groceries", data.GetCategoryName(23));
        Assert.Contains(data.GetCategoryListRows(), row => row.ID == 11 && row.IsSub && row.IsRevenue && row.ParentCategoryID == 10);
        Assert.Equal("Rent January", data.GetTransaction(101).Purpose);
        var split = data.GetTransaction(103).Splits!;
        Assert.Equal([(104, 23, -85m, "Food"), (105, 28, -35m, "Cleaning supplies")], split.Select(s => (s.ID, s.CategoryID, s.Amount, s.Purpose)));
        // The two halves of the transfer point at each other, 108 to 109 and 109 to 108, so either
        // side can find its partner.
        Assert.Equal(109, data.GetTransaction(108).TransferTransactionID);
        Assert.Equal(108, data.GetTransaction(109).TransferTransactionID);
        Assert.Equal("Electricity bill January", data.GetTransaction(107).Purpose);
        Assert.Equal("Interest Q1 2024", data.GetTransaction(112).Purpose);

        var rent = data.GetRecurringTransaction(114);
        // The imported rent payment keeps frequency 3 with an instance count of 1, and its amount
        // is stored as -750.
        Assert.Equal((3, 1.0, -750m), (rent.Frequency, rent.FrqInstCount, rent.Amount));
    }
}
