/*
 * Checks the HTML and headers that the register routes return, rather than the stored data. Rows
 * are entered through the register's new row, and their ids are read back from the returned
 * markup. The tests then look for markers in the register page, the paged and infinite-load
 * fragments, the edit row, the context menu, the splits dialog and the import preview.
 */
using System.Net;
using System.Text.RegularExpressions;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

/// <summary>
/// What the Accounts and Transactions views render through the routes: the register with rows,
/// balances and paging, the edit row, the context menu, the splits dialog and the import preview.
/// </summary>
public class RegisterViewTests
{
    /// <summary>Enters a row in the new row of the register; returns the saved row's id.</summary>
    private static async Task<int> EnterRow(HttpClient client, params (string, string)[] fields)
    {
        var row = await (await Enter(client, fields)).Content.ReadAsStringAsync();
        // The saved row's markup carries its id in data-id; the first match there is taken as the
        // new id.
        return int.Parse(Regex.Match(row, "data-id=\"(\\d+)\"").Groups[1].Value);
    }

    [Fact]
    public async Task AccountEditMarksTheInvalidAmount()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        await Prepare(app, client);

        // ID 0 asks for a new account. The amount 1x cannot be parsed, so the dialog comes back
        // with its error block and the amount input marked invalid.
        var reply = await client.PostAsync("/accounts/edit", Form(("ID", "0"), ("Name", "Cash"), ("InitialAmount", "1x"), ("Button", "saveAndClose")));
        var html = await reply.Content.ReadAsStringAsync();

        Assert.Contains("dialogForm__error", html);
        Assert.Matches("name=\"InitialAmount\"[^>]*input--invalid", html);
    }

    [Fact]
    public async Task RegisterRendersRowsBalancesPagingEditRowAndMenu()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        await Prepare(app, client);
        var first = await EnterRow(client, ("Date", "2026-01-02"), ("Category", "Food"), ("Payment", "10"));
        var second = await EnterRow(client, ("Date", "2026-01-03"), ("Category", "Food"), ("Payment", "2.50"));

        var index = await client.GetStringAsync("/transactions");
        Assert.Contains("accountSelector--current", index);
        Assert.Contains("data-total=\"2\"", index);
        // Besides the two entered rows, the page holds a row with data-id 0. 87.50 matches an
        // opening balance of 100 less the payments of 10 and 2.50.
        Assert.Contains("data-id=\"0\"", index);
        Assert.Contains("87.50", index);
        Assert.Equal(6, Regex.Matches(index, "class=\"form registerFilter\"").Count);

        Assert.Contains($"data-id=\"{first}\"", await client.GetStringAsync("/transactions?skip=2&take=1"));

        // At offset 1 with one row, this fragment holds first and not second, so in the fragment's
        // order second comes before first.
        var page = await client.GetStringAsync("/transactions/infinityload?skip=1&take=1");
        Assert.Contains($"data-id=\"{first}\"", page);
        Assert.DoesNotContain($"data-id=\"{second}\"", page);

        var editor = await client.GetStringAsync($"/transactions/editrow?id={second}");
        Assert.Matches("name=\"Payment\"[^>]*value=\"2.50\"", editor);
        // Opening a second edit row while second is still being edited fails with 409 Conflict,
        // and X-Register-Edit-Id names the row that is already open.
        var conflict = await client.GetAsync($"/transactions/editrow?id={first}");
        Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);
        Assert.Equal(second.ToString(), conflict.Headers.GetValues("X-Register-Edit-Id").Single());

        // With two rows selected, the context menu offers to combine or delete them.
        var menu = await client.GetStringAsync($"/transactions/contextnav?ids={first},{second}&anchorId={first}");
        Assert.Contains("/transactions/combinedialog?ids=", menu);
        Assert.Contains("/transactions/deletedialog?ids=", menu);
    }

    [Fact]
    public async Task SplitsDialogShowsTheSavedLines()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        await Prepare(app, client);
        var id = await EnterRow(client, ("Date", "2026-01-02"), ("Payment", "30"), ("CategoryKind", "split"),
            ("Splits[0].Category", "Food"), ("Splits[0].Amount", "20"), ("Splits[1].Category", "Food"), ("Splits[1].Amount", "10"));

        var dialog = await client.GetStringAsync($"/transactions/splitsdialog?popupId=p&transactionId={id}");

        // The dialog renders three line elements for the two saved splits, and the parent amount
        // appears as 30.00.
        Assert.Equal(3, Regex.Matches(dialog, "class=\"splitsDialog__line\"").Count);
        Assert.Contains("class=\"splitsDialog__parent\">30.00<", dialog);
    }

    [Fact]
    public async Task ImportPreviewListsTheStatementAndPostsItsRowsBackByIndex()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        await Prepare(app, client);
        app.Dialogs.Paths.Enqueue(Path.Combine(AppContext.BaseDirectory, "Data", "register-statement.xml"));
        Assert.Contains("/transactions/importpreview", await client.GetStringAsync("/transactions/import"));

        var preview = await client.GetStringAsync("/transactions/importpreview?popupId=p");
        Assert.Contains("Bakery Miller", preview);
        Assert.Contains("name=\"Rows[1].Import\"", preview);

        // Every input as the browser posts it (unchecked boxes left out), a category typed in each row, then Import.
        var fields = Regex.Matches(preview, "<input([^>]*)>").Select(input => input.Groups[1].Value)
            .Where(input => !input.Contains("type=\"checkbox\"") || input.Contains("checked"))
            .Select(input => (Regex.Match(input, "name=\"([^\"]*)\"").Groups[1].Value, System.Net.WebUtility.HtmlDecode(Regex.Match(input, "value=\"([^\"]*)\"").Groups[1].Value)))
            .Where(field => field.Item1 != "")
            .Select(field => field.Item1.EndsWith("].Category") ? (field.Item1, "Food") : field);
        // Values are HTML-decoded because the preview writes them encoded inside attributes, and
        // nameless inputs are dropped. Posting Import answers with JSON, and the register then
        // counts the statement's two rows.
        var reply = await client.PostAsync("/transactions/importpreview", Form([.. fields, ("Button", "import")]));
        Assert.Equal("application/json; charset=utf-8", reply.Content.Headers.ContentType!.ToString());
        Assert.Contains("data-total=\"2\"", await client.GetStringAsync("/transactions"));
    }
}
