using System.Net;
using LorsaLio.LocalMoney.Features.Data;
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

        var reply = await client.PostAsync("/settings/index", Form(("Tab", "currencies"), ("Button", "saveClose"), ("RecentDocumentLimit", "5"),
            ("Currencies[0].ID", euro.ToString()), ("Currencies[0].Name", "Euro (€)"), ("Currencies[0].IsoCode", "eur"),
            ("Currencies[1].ID", "0"), ("Currencies[1].Name", "Bitcoin"), ("Currencies[1].IsoCode", "XBT"),
            ("RecipientRequired", "true"), ("BackupOnExit", "true"), ("BackupPath", "copies/Budget-copy")));
        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);

        Assert.Equal(["Bitcoin", "Euro (€)"], data.Currencies.Select(currency => currency.Name));
        Assert.Equal("EUR", data.GetCurrencyCode(euro));
        Assert.True(data.DocumentSettings.RecipientRequired);
        Assert.False(data.DocumentSettings.MainCategoryRequired);
        Assert.Equal(Path.Combine(app.Home, "copies", "Budget-copy.lmoney"), data.DocumentSettings.BackupPath);
    }
}
