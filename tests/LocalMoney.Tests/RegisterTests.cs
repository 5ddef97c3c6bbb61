/*
 * Drives the account register through its HTTP routes and verifies the outcome in the data
 * service. The tests cover adding, editing and deleting an account; entering rows with a new
 * recipient, a category path, a split and a transfer; filtering by a column and sorting; and
 * combining, moving and deleting rows. The private Register helper reads an account's rows in
 * date-ascending order with an empty filter and at most 100 rows. Assertions therefore see the
 * stored order, whatever the user's sort or filters are.
 */
using System.Net;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

public class RegisterTests
{
    [Fact]
    public async Task AddEditAndDeleteAnAccount()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        await NewDocument(app, client);

        await AddAccount(client, "Checking", "100");
        var id = Assert.Single(data.Accounts).ID;
        // Only Name is posted, yet the initial amount stays 100, so fields left out of the edit
        // post keep their stored values.
        await client.PostAsync("/accounts/edit", Form(("ID", id.ToString()), ("Name", "Giro"), ("Button", "saveAndClose")));
        Assert.Equal("Giro", data.GetAccount(id)!.Name);
        Assert.Equal(100m, data.GetAccount(id)!.InitialAmount);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/accounts/delete", Form(("id", id.ToString())))).StatusCode);
        Assert.Empty(data.Accounts);
    }

    [Fact]
    public async Task EnterARecipientCategorySplitAndTransferWithRunningBalance()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = await Prepare(app, client);
        await client.PostAsync("/categories/createfromentry", Form(("Name", "Groceries"), ("ParentName", "Food")));

        // An unknown recipient without CreatePayee is not saved. The reply names the field to
        // confirm in X-Register-Confirm, and the same row is posted again with CreatePayee=true.
        var unknown = await Enter(client, ("Date", "2026-01-10"), ("Recipient", "Baker"), ("Category", "Food"), ("SubCategory", "Groceries"), ("Payment", "12.50"));
        Assert.Equal("Recipient", unknown.Headers.GetValues("X-Register-Confirm").Single());
        await Enter(client, ("Date", "2026-01-10"), ("Recipient", "Baker"), ("CreatePayee", "true"), ("Category", "Food"), ("SubCategory", "Groceries"), ("Payment", "12.50"));
        // A split row: the payment of 20 is divided into 15 for Food and 5 for Food : Groceries,
        // and both are stored as the negatives -15 and -5.
        await Enter(client, ("Date", "2026-01-11"), ("CategoryKind", "split"), ("Payment", "20"),
            ("Splits[0].Category", "Food"), ("Splits[0].Amount", "15"), ("Splits[1].Category", "Food"), ("Splits[1].SubCategory", "Groceries"), ("Splits[1].Amount", "5"));
        // With CategoryKind transfer, SubCategory carries the other account's name, so this 30
        // leaves Checking and arrives in Savings.
        await Enter(client, ("Date", "2026-01-12"), ("CategoryKind", "transfer"), ("SubCategory", "Savings"), ("Payment", "30"));

        // Turning the setting on directly in the document makes the next row without a subcategory
        // fail, and X-Row-Invalid-Field names the field at fault.
        data.DocumentSettings.SubCategoryRequired = true;
        var noSub = await Enter(client, ("Date", "2026-01-13"), ("Category", "Food"), ("Payment", "1"));
        Assert.Equal("SubCategory", noSub.Headers.GetValues("X-Row-Invalid-Field").Single());

        var rows = Register(data, "Checking");
        // The balances imply an opening balance of 100 in Checking: 100 − 12.50 = 87.50, then − 20
        // = 67.50, then − 30 = 37.50. The rejected row of 1 is not among them.
        Assert.Equal([87.5m, 67.5m, 37.5m], rows.Select(row => row.Balance));
        Assert.Equal("Baker", data.GetPayeeName(rows[0].PayeeID));
        Assert.Equal("Food : Groceries", data.GetCategoryName(rows[0].CategoryID));
        Assert.Equal([-15m, -5m], rows[1].Splits!.Select(split => split.Amount));
        Assert.Contains("Savings", RegisterText.Category(rows[2], data, app.Services.GetRequiredService<IMultiLanguageService>()));
        Assert.Equal(30m, Assert.Single(Register(data, "Savings")).Amount);
    }

    [Fact]
    public async Task FilterByAColumnClearItAndSort()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = await Prepare(app, client);
        await Enter(client, ("Date", "2026-01-10"), ("Purpose", "bread"), ("Category", "Food"), ("Payment", "1"));
        await Enter(client, ("Date", "2026-01-11"), ("Purpose", "milk"), ("Category", "Food"), ("Payment", "2"));
        var filters = app.Services.GetRequiredService<IRegisterFilterService>();
        var checking = data.Accounts.Single(account => account.Name == "Checking").ID;
        // A local helper that asks for zero rows and returns only the total count under the filter
        // currently stored for this document and account.
        int Shown() { data.GetFilteredAndSortedTransactions(checking, TransactionsSort.DateAscending, filters.Get(data.CurrentPath, checking), 0, 0, out var total); return total; }

        // Filter matching ignores case: the text MILK finds the row whose purpose is milk, and
        // clearing the column brings both rows back.
        await client.PostAsync("/transactions/filter", Form(("Column", "purpose"), ("Text", "MILK")));
        Assert.Equal(1, Shown());
        await client.PostAsync("/transactions/filter", Form(("Column", "purpose"), ("Button", "clear")));
        Assert.Equal(2, Shown());

        var settings = app.Services.GetRequiredService<IUserSettingsService>().UserSettings;
        var before = settings.CurrentTransactionsSort;
        // Posting sort with no body changes the stored sort; the test checks only that the new
        // value differs from the one before.
        await client.PostAsync("/transactions/sort", null);
        Assert.NotEqual(before, settings.CurrentTransactionsSort);
    }

    [Fact]
    public async Task CombineMoveAndDeleteTransactions()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = await Prepare(app, client);
        // The dates are 2026-01-11, -12 and -13 with payments 1, 2 and 3, so date order and amount
        // order agree: ids[0] is -1, ids[1] is -2 and ids[2] is -3.
        foreach (var payment in new[] { "1", "2", "3" })
            await Enter(client, ("Date", "2026-01-1" + payment), ("Category", "Food"), ("Payment", payment));
        var ids = Register(data, "Checking").Select(row => row.ID).ToList();
        var savings = data.Accounts.Single(account => account.Name == "Savings").ID;

        // Combining ids[0] and ids[1] keeps the anchor ids[0], removes ids[1] and puts the sum on
        // the anchor: -1 + -2 = -3.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/transactions/combine", Form(("IDs", $"{ids[0]},{ids[1]}"), ("AnchorID", ids[0].ToString())))).StatusCode);
        Assert.Null(data.GetTransaction(ids[1]));
        Assert.Equal(-3m, data.GetTransaction(ids[0]).Amount);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/transactions/move", Form(("IDs", ids[2].ToString()), ("AccountID", savings.ToString())))).StatusCode);
        Assert.Equal(savings, data.GetTransaction(ids[2]).AccountID);

        // After the combine and the move, only ids[0] is left in Checking, so deleting it empties
        // the register.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/transactions/delete", Form(("ids", ids[0].ToString())))).StatusCode);
        Assert.Empty(Register(data, "Checking"));
    }

    private static List<Features.Data.Entities.Transaction> Register(IDataService data, string account) =>
        data.GetFilteredAndSortedTransactions(data.Accounts.Single(item => item.Name == account).ID,
            TransactionsSort.DateAscending, new RegisterFilter(), 0, 100, out _);
}
