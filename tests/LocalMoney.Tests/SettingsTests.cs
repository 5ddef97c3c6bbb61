/*
 * Saves the settings form with currency rows and document options through the settings route, then
 * checks the document through the data service. It also checks that an invalid currency brings the
 * form back on the currencies tab, and that the backup-path browse route works. Currencies[n] rows
 * are bound by index, and ID 0 adds a new currency.
 */
using System.Net;
using System.Net.Http.Json;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

public class SettingsTests
{
    [Fact]
    public async Task EditCurrenciesAndDocumentSettings()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var data = app.Services.GetRequiredService<IDataService>();
        await NewDocument(app, client);
        var euro = data.Currencies.Single(currency => currency.IsoCode == "EUR").ID;

        var reply = await client.PostAsync("/settings/index", Form(("Tab", "currencies"), ("Button", "saveAndClose"), ("RecentDocumentLimit", "5"),
            ("Currencies[0].ID", euro.ToString()), ("Currencies[0].Name", "Euro (€)"), ("Currencies[0].IsoCode", "eur"),
            ("Currencies[1].ID", "0"), ("Currencies[1].Name", "Bitcoin"), ("Currencies[1].IsoCode", "XBT"),
            ("RecipientRequired", "true"), ("BackupOnExit", "true"), ("BackupPath", "copies/Budget-copy")));
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);

        // Only the two posted currencies remain, listed by name, and the lower-case code eur is
        // stored as EUR.
        Assert.Equal(["Bitcoin", "Euro (€)"], data.Currencies.Select(currency => currency.Name));
        Assert.Equal("EUR", data.GetCurrencyCode(euro));
        Assert.True(data.DocumentSettings.RecipientRequired);
        // MainCategoryRequired was not posted, so it reads as false.
        Assert.False(data.DocumentSettings.MainCategoryRequired);
        // The relative backup path is resolved under the app's home folder and gets the .lmoney
        // extension.
        Assert.Equal(Path.Combine(app.Home, "copies", "Budget-copy.lmoney"), data.DocumentSettings.BackupPath);

        var invalid = await client.PostAsync("/settings/index", Form(("Tab", "general"), ("RecentDocumentLimit", "5"),
            ("Currencies[0].ID", euro.ToString()), ("Currencies[0].Name", ""), ("Currencies[0].IsoCode", "EUR")));
        // Although the general tab was posted, the empty currency name sends the form back with
        // the currencies tab selected.
        Assert.Contains("data-tab=\"currencies\" aria-selected=\"true\"", await invalid.Content.ReadAsStringAsync());

        app.Dialogs.Paths.Enqueue(Path.Combine(app.Home, "copies", "Other"));
        var browsed = await client.PostAsync("/settings/browsebackuppath", Form(("path", "")));
        // The path picked in the dialog has no extension, so the reply's value gets .lmoney
        // appended.
        Assert.Equal(Path.Combine(app.Home, "copies", "Other.lmoney"), (await browsed.Content.ReadFromJsonAsync<OpenResultData<string>>())!.Value);
    }
}
