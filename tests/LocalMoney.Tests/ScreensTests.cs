/*
 * Covers the Payments, Recipients, Categories and Import rules views by posting their forms and
 * reading the results back from the data service. Each test instance builds its own app and
 * document in the constructor, with one account and one main category, and disposes the app
 * afterwards. Post sends form fields. InvalidField expects a 400 reply and returns the field named
 * in its header. AddTransaction creates a recurring payment and enters today's occurrence, which
 * gives a recipient or category a use before a delete.
 */
using System.Net;
using System.Text.RegularExpressions;
using LorsaLio.LocalMoney.Features.Data;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

/// <summary>
/// The jobs of the Payments, Recipients, Categories and Import rules views, through their routes,
/// on a new document with one account.
/// </summary>
public sealed class ScreensTests : IDisposable
{
    /// <summary>
    /// One app per test instance: xUnit creates a new instance for each test and calls Dispose
    /// after it.
    /// </summary>
    private readonly AppFactory _app = new();
    private readonly HttpClient _client;
    private readonly IDataService _data;
    private readonly int _accountID;
    /// <summary>
    /// Today in the yyyy-MM-dd form that the forms post and the payment keys contain.
    /// </summary>
    private readonly string _today = DateTime.Today.ToString("yyyy-MM-dd");

    public ScreensTests()
    {
        _client = _app.CreateGatedClient();
        _data = _app.Services.GetRequiredService<IDataService>();
        // The document is created directly through the data service rather than through the
        // routes, so setup has no dialog or password step.
        _data.CreateNew(Path.Combine(_app.Home, "screens.lmoney"));
        // An account saved with only a name; its id is used by every payment and register query in
        // these tests.
        _data.TrySaveAccount(new AccountEdit { Name = "Giro" }, out var account, out _, out _);
        _accountID = account!.ID;
        // Living is the main category posted by the payment form and used by the transaction
        // helper.
        _data.TrySaveCategory(new CategoryEdit { Name = "Living" }, out _, out _, out _);
    }

    public void Dispose() => _app.Dispose();

    private Task<HttpResponseMessage> Post(string url, params (string Name, string Value)[] fields) =>
        _client.PostAsync(url, Form(fields));

    private static string InvalidField(HttpResponseMessage reply)
    {
        // An invalid form comes back as 400 Bad Request, with the failing field named in
        // X-Row-Invalid-Field.
        Assert.Equal(HttpStatusCode.BadRequest, reply.StatusCode);
        return reply.Headers.GetValues("X-Row-Invalid-Field").Single();
    }

    // A posted transaction today, entered from a monthly payment as the Payments view does.
    private void AddTransaction(string recipient, string category, string? subCategory = null)
    {
        // The payment is stored as -3 with CreatePayee set, so a recipient name that is not yet
        // known is created along with it.
        Assert.True(_data.TryCreateRecurringTransaction(new RecurringTransactionEdit
        {
            AccountID = _accountID, Frequency = 3, FrqInstCount = 1,
            Entry = new RegisterTransactionEdit
            {
                Date = DateTime.Today, RecipientName = recipient, CreatePayee = true, CategoryKind = "category",
                CategoryName = category, SubCategoryName = subCategory, Amount = -3, AmountSpecified = true, AmountValid = true
            }
        }, out var payment, out _, out _, out _));
        // Entering today's occurrence by its key must post exactly one transaction; that
        // transaction gives the recipient and category their use.
        Assert.Equal(1, _data.EnterDueOccurrences([new RecurringOccurrenceKey(payment!.ID, DateTime.Today)]));
    }

    [Fact]
    public async Task PaymentIsAddedEnteredEditedAndDeleted()
    {
        (string, string)[] Payment(int id, string frequency, string createPayee, string amount) =>
        [
            ("ID", id.ToString()), ("AccountID", _accountID.ToString()), ("RecurrenceCode", frequency), ("Date", _today),
            ("Recipient", "Landlord"), ("CreatePayee", createPayee), ("Category", "Living"), ("Purpose", "Rent"), ("Payment", amount), ("Button", "saveAndClose")
        ];

        // An empty recurrence code is rejected, and the dialog returns with its error block.
        Assert.Contains("dialogForm__error", await (await Post("/payments/edit", Payment(0, "", "true", "500"))).Content.ReadAsStringAsync());
        // With recurrence code 3:1 but CreatePayee false, the unknown Landlord is not saved.
        // X-Register-Confirm names Recipient, and the post is repeated with CreatePayee true.
        var confirm = await Post("/payments/edit", Payment(0, "3:1", "false", "500"));
        Assert.Equal("Recipient", confirm.Headers.GetValues("X-Register-Confirm").Single());
        Assert.Equal(HttpStatusCode.OK, (await Post("/payments/edit", Payment(0, "3:1", "true", "500"))).StatusCode);

        // Each due occurrence on the Payments view has a Keys input valued as the payment id, a
        // colon and the date, for example 7:2026-01-10. This picks today's occurrence.
        var key = Regex.Match(await _client.GetStringAsync("/payments"), "name=\"Keys\" value=\"(\\d+:" + _today + ")\"").Groups[1].Value;
        Assert.Equal(HttpStatusCode.OK, (await Post("/payments/enter", ("Keys", key))).StatusCode);
        // The payment of 500 is entered as a transaction of -500.
        var entered = _data.GetFilteredAndSortedTransactions(_accountID, TransactionsSort.DateDescending, new RegisterFilter(), 0, 10, out _);
        Assert.Equal(-500m, Assert.Single(entered).Amount);
        Assert.DoesNotContain(key, await _client.GetStringAsync("/payments"));
        // The last key on the page is a later occurrence; entering it also drops it from the list.
        var later = Regex.Matches(await _client.GetStringAsync("/payments"), "name=\"Keys\" value=\"([^\"]*)\"").Last().Groups[1].Value;
        await Post("/payments/enter", ("Keys", later));
        Assert.DoesNotContain(later, await _client.GetStringAsync("/payments"));

        // The payment id is the part of the key before the colon.
        var id = int.Parse(key.Split(':')[0]);
        Assert.Contains("value=\"Landlord\"", await _client.GetStringAsync($"/payments/edit?id={id}"));
        Assert.Contains("Delete this recurring payment?", await _client.GetStringAsync($"/payments/deletedialog?id={id}"));
        // Landlord exists by now, so CreatePayee false passes without a confirm, and the payment
        // of 600 is stored as -600.
        await Post("/payments/edit", Payment(id, "3:1", "false", "600"));
        Assert.Equal(-600m, _data.GetRecurringTransaction(id).Amount);
        await Post("/payments/delete", ("id", id.ToString()));
        Assert.Null(_data.GetRecurringTransaction(id));
    }

    [Fact]
    public async Task RecipientIsAddedEditedHiddenAndDeletedMovingItsTransactions()
    {
        // A name of only a space counts as empty and is rejected with Name as the invalid field.
        Assert.Equal("Name", InvalidField(await Post("/recipients/save", ("ID", "0"), ("Name", " "))));
        Assert.Contains("Bakery", await (await Post("/recipients/save", ("ID", "0"), ("Name", "Bakery"))).Content.ReadAsStringAsync());
        await Post("/recipients/save", ("ID", "0"), ("Name", "Market"));
        var bakery = _data.GetPayees().Single(payee => _data.GetPayeeName(payee.ID) == "Bakery").ID;
        var market = _data.GetPayees().Single(payee => _data.GetPayeeName(payee.ID) == "Market").ID;

        // Saving the existing Bakery with an alias and the hidden flag returns its row, which
        // shows the fa-eye-slash hidden icon.
        var row = await (await Post("/recipients/save", ("ID", bakery.ToString()), ("Name", "Bakery"), ("Alias", "Baker"), ("IsHidden", "true"))).Content.ReadAsStringAsync();
        Assert.Contains("fa-eye-slash", row);
        Assert.Equal("Baker", _data.GetPayee(bakery).Alias);

        Assert.Contains("value=\"Baker\"", await _client.GetStringAsync($"/recipients/editrow?id={bakery}"));
        // A transaction gives Bakery a use, so its delete dialog offers another recipient, Market,
        // to move that use to.
        AddTransaction("Bakery", "Living");
        Assert.Contains("Market", await _client.GetStringAsync($"/recipients/deletedialog?id={bakery}"));
        var uses = _data.CountPayeeUsages(bakery);
        Assert.True(uses > 0);
        // Deleting with MoveToPayeeID moves Bakery's uses over. Market had none before, so its
        // count then equals Bakery's old count.
        await Post("/recipients/delete", ("ID", bakery.ToString()), ("MoveToPayeeID", market.ToString()));
        Assert.Null(_data.GetPayee(bakery));
        Assert.Equal(uses, _data.CountPayeeUsages(market));
    }

    [Fact]
    public async Task CategoriesAreAddedRenamedMovedAndDeletedMovingTheirUses()
    {
        // Single fails the test if no row, or more than one, matches the name ending and the sub
        // flag among the non-header rows.
        int Find(string name, bool isSub) => _data.GetCategoryListRows().Single(row => !row.IsHeader && row.IsSub == isSub && row.Name.EndsWith(name)).ID;

        // An empty name is rejected with Name as the invalid field.
        Assert.Equal("Name", InvalidField(await Post("/categories/save", ("ID", "0"), ("Name", ""))));
        Assert.Contains("Home", await (await Post("/categories/save", ("ID", "0"), ("Name", "Home"))).Content.ReadAsStringAsync());
        // Car is a revenue category, so a subcategory moved under it later takes on Car's type.
        await Post("/categories/save", ("ID", "0"), ("Name", "Car"), ("IsRevenue", "true"));
        var home = Find("Home", false);
        var car = Find("Car", false);
        // IsSub together with ParentCategoryID makes Rent a subcategory of Home.
        await Post("/categories/save", ("ID", "0"), ("Name", "Rent"), ("IsSub", "true"), ("ParentCategoryID", home.ToString()));
        var sub = Find("Rent", true);

        await Post("/categories/save", ("ID", sub.ToString()), ("Name", "Garage"));
        Assert.Contains("value=\"Garage\"", await _client.GetStringAsync($"/categories/editrow?id={sub}"));
        // The move dialog for the subcategory lists Car as a possible new parent.
        Assert.Contains("Car", await _client.GetStringAsync($"/categories/movedialog?id={sub}"));
        Assert.Equal(HttpStatusCode.OK, (await Post("/categories/move", ("ID", sub.ToString()), ("ParentCategoryID", car.ToString()))).StatusCode);
        Assert.Equal(car, _data.GetCategory(sub).ParentCategoryID);
        // After the move, the subcategory has the same type as its new parent.
        Assert.Equal(_data.GetCategory(car).Type, _data.GetCategory(sub).Type);
        Assert.Contains("Garage", await _client.GetStringAsync("/categories"));

        // Car : Garage gets a use through an entered transaction before it is deleted.
        AddTransaction("Garage owner", "Car", "Garage");
        var uses = _data.CountCategoryUsages(sub);
        Assert.True(uses > 0);
        Assert.Contains("Home", await _client.GetStringAsync($"/categories/deletedialog?id={sub}"));
        // Deleting with MoveToCategoryID moves the uses to Home, which had none before, so its
        // count then equals the subcategory's old count.
        Assert.Equal(HttpStatusCode.OK, (await Post("/categories/delete", ("ID", sub.ToString()), ("MoveToCategoryID", home.ToString()))).StatusCode);
        Assert.Null(_data.GetCategory(sub));
        Assert.Equal(uses, _data.CountCategoryUsages(home));
    }

    [Fact]
    public async Task ImportRulesAreAddedEditedReorderedAppliedAndDeleted()
    {
        (string, string)[] Rule(int id, string searchText, string recipient) =>
            [("ID", id.ToString()), ("SourceKind", "Purpose"), ("SearchText", searchText), ("DestinationKind", "Recipient"), ("DestinationRecipient", recipient)];

        await Post("/recipients/save", ("ID", "0"), ("Name", "Landlord"));
        await Post("/recipients/save", ("ID", "0"), ("Name", "Bakery"));
        // A rule with empty search text is rejected with SearchText as the invalid field.
        Assert.Equal("SearchText", InvalidField(await Post("/importrules/save", Rule(0, "", "Landlord"))));
        Assert.Contains("Landlord", await (await Post("/importrules/save", Rule(0, "rent", "Landlord"))).Content.ReadAsStringAsync());
        await Post("/importrules/save", Rule(0, "bread", "Bakery"));
        // ids holds the rule ids in stored order; ids[0] is then edited to search for flat.
        var ids = _data.GetImportRules().Select(rule => rule.ID).ToArray();
        await Post("/importrules/save", Rule(ids[0], "flat", "Landlord"));
        Assert.Equal("flat", _data.GetImportRule(ids[0]).SearchText);
        Assert.Contains("value=\"flat\"", await _client.GetStringAsync($"/importrules/editrow?id={ids[0]}"));

        // Moving the second rule up swaps the two, so the stored order becomes ids reversed; the
        // reply lists the rules, Bakery's included.
        Assert.Contains("Bakery", await (await Post("/importrules/move", ("ID", ids[1].ToString()), ("Direction", "up"))).Content.ReadAsStringAsync());
        Assert.Equal(ids.Reverse(), _data.GetImportRules().Select(rule => rule.ID));
        // Posting the full id list restores that order and answers 204 No Content.
        Assert.Equal(HttpStatusCode.NoContent, (await Post("/importrules/order", ("IDs", ids[0].ToString()), ("IDs", ids[1].ToString()))).StatusCode);
        Assert.Equal(ids, _data.GetImportRules().Select(rule => rule.ID));

        // Apply answers with JSON. The lower-case search text flat matches the purpose Flat March,
        // so Landlord is returned as the recipient.
        var applied = await (await Post("/importrules/apply", ("Purpose", "Flat March"))).Content.ReadAsStringAsync();
        Assert.Contains("\"recipient\":\"Landlord\"", applied);

        await Post("/importrules/delete", ("ID", ids[0].ToString()));
        Assert.Null(_data.GetImportRule(ids[0]));
    }
}
