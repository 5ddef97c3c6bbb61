/*
 * End-to-end tests of creating, saving, closing, reopening and password-protecting a document,
 * plus helpers that other test classes import statically. The helpers drive the pages as a user
 * would. NewDocument answers the Save dialog and skips the password. AddAccount and Enter post the
 * account popup and the register row. Prepare builds a common starting document, and Form turns
 * key/value pairs into a url-encoded body.
 */
using System.Net;
using LorsaLio.LocalMoney.Features.Data;
using Microsoft.Extensions.DependencyInjection;

namespace LorsaLio.LocalMoney.Tests;

public class DocumentTests
{
    [Fact]
    public async Task CreateSaveCloseAndReopenADocument()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        var path = await NewDocument(app, client);
        Assert.Contains(data.Currencies, currency => currency.IsoCode == "EUR");
        await AddAccount(client, "Checking");

        // Save and close both answer 200, and after close no document is loaded.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/documents/save")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/documents/close")).StatusCode);
        Assert.False(data.HasDocument);

        // Reopening by path from the recent list, escaped for the query string, restores the saved
        // account.
        await client.GetAsync("/documents/openrecent?path=" + Uri.EscapeDataString(path));
        Assert.Equal(path, data.CurrentPath);
        Assert.Equal("Checking", Assert.Single(data.Accounts).Name);
    }

    [Fact]
    public async Task ProtectAndUnlockADocument()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        var path = await NewDocument(app, client);

        // Protect takes the password twice; afterwards the file on disk is encrypted.
        await client.PostAsync("/documents/password", Form(("Mode", "Protect"), ("Path", path), ("Password", "secret"), ("ConfirmPassword", "secret")));
        Assert.True(data.IsEncrypted(path));
        await client.GetAsync("/documents/close");

        var reply = await client.GetAsync("/documents/openrecent?path=" + Uri.EscapeDataString(path));
        // An encrypted file is not loaded on open; the reply leads to the password popup in Unlock
        // mode.
        Assert.Contains("mode=Unlock", await reply.Content.ReadAsStringAsync());
        await client.PostAsync("/documents/password", Form(("Mode", "Unlock"), ("Path", path), ("Password", "wrong")));
        // A wrong password leaves no document open; the right one loads it and marks it as
        // encrypted.
        Assert.False(data.HasDocument);
        await client.PostAsync("/documents/password", Form(("Mode", "Unlock"), ("Path", path), ("Password", "secret")));
        Assert.True(data.CurrentDocumentIsEncrypted);
    }

    /// <summary>
    /// Creates Budget.lmoney in the test home as a user would: /documents/new, the Save dialog
    /// (answered without the extension), then the password popup with "skip".
    /// </summary>
    internal static async Task<string> NewDocument(AppFactory app, HttpClient client)
    {
        var path = Path.Combine(app.Home, "Budget.lmoney");
        // The dialog answers without the extension, yet CurrentPath must end in .lmoney, so the
        // app adds it.
        app.Dialogs.Paths.Enqueue(Path.Combine(app.Home, "Budget"));
        var reply = await client.GetAsync("/documents/new");
        Assert.Contains("mode=Create", await reply.Content.ReadAsStringAsync());
        // The skip button finishes creation with no password.
        await client.PostAsync("/documents/password", Form(("Mode", "Create"), ("Path", path), ("Button", "skip")));
        Assert.Equal(path, app.Services.GetRequiredService<IDataService>().CurrentPath);
        return path;
    }

    /// <summary>
    /// Adds an account through the account popup with "Save and close"; it becomes the current account.
    /// </summary>
    internal static async Task AddAccount(HttpClient client, string name, string initialAmount = "")
    {
        // ID 0 asks for a new account, and the reply must be 200.
        var reply = await client.PostAsync("/accounts/edit", Form(("ID", "0"), ("Name", name), ("InitialAmount", initialAmount), ("Button", "saveAndClose")));
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
    }

    /// <summary>
    /// A new document with the accounts Savings and Checking (100, current) and the expenditure category Food.
    /// </summary>
    internal static async Task<IDataService> Prepare(AppFactory app, HttpClient client)
    {
        await NewDocument(app, client);
        await AddAccount(client, "Savings");
        // Checking is added last, which makes it the current account, and it gets an initial
        // amount of 100.
        await AddAccount(client, "Checking", "100");
        // No IsRevenue field is posted, so Food is an expenditure category.
        await client.PostAsync("/categories/createfromentry", Form(("Name", "Food")));
        return app.Services.GetRequiredService<IDataService>();
    }

    /// <summary>
    /// Opens the new row of the register and saves it; the reply renders the saved row.
    /// </summary>
    internal static async Task<HttpResponseMessage> Enter(HttpClient client, params (string Key, string Value)[] fields)
    {
        // The register's new row is opened first, then saved under ID 0 with the given fields.
        await client.GetAsync("/transactions/editrow?id=0");
        return await client.PostAsync("/transactions/save", Form([("ID", "0"), .. fields]));
    }

    /// <summary>
    /// Keys keep their order and may repeat, as a browser form posts them.
    /// </summary>
    internal static FormUrlEncodedContent Form(params (string Key, string Value)[] fields) =>
        new(fields.Select(field => KeyValuePair.Create(field.Key, field.Value)));
}
