using System.Net;

namespace LorsaLio.LocalMoney.Tests;

public class StartTests
{
    [Fact]
    public async Task GateAnswers401WithoutCookieAndLetsTheSplashUrlIn()
    {
        using var app = new AppFactory();
        var stranger = app.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.GetAsync("/status")).StatusCode);

        var client = app.CreateGatedClient();
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/status")).StatusCode);
    }
}
