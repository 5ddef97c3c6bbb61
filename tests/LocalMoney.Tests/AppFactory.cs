using System.Net;
using System.Reflection;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Misc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace LorsaLio.LocalMoney.Tests;

/// <summary>
/// Starts the program as Program.Main does in browser mode (Program.CreateHostBuilder with
/// "nophotino", Startup, the real routes), with its settings and documents in a fresh temporary home.
/// The native file dialogs are the only part replaced: Dialogs answers with the path a user would pick.
/// </summary>
public class AppFactory : WebApplicationFactory<Program>
{
    public string Home { get; }
    public TestDialogs Dialogs { get; } = new();

    public AppFactory()
    {
        Home = Directory.CreateTempSubdirectory("localmoney-test-").FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("XDG_STATE_HOME", Path.Combine(Home, ".local", "state"));
    }

    protected override IHostBuilder CreateHostBuilder() =>
        Program.CreateHostBuilder(["nophotino"])
            .ConfigureWebHost(web => web.ConfigureTestServices(services =>
                services.AddSingleton<INativeDialogService>(Dialogs)));

    protected override IHost CreateHost(IHostBuilder builder)
    {
        // The status lists are static, shared by every host of the process: each test starts with none.
        foreach (var name in new[] { "_messages", "_progresses" })
            ((System.Collections.IList)typeof(StatusService).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!).Clear();
        var host = base.CreateHost(builder);
        host.Services.GetRequiredService<PhotinoAppWindow>().MarkContentReady();
        return host;
    }

    /// <summary>
    /// A client that has passed the loopback gate through the browser splash URL.
    /// </summary>
    public HttpClient CreateGatedClient()
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var session = Services.GetRequiredService<LoopbackSession>();
        var reply = client.GetAsync(new Uri(session.GetBrowserSplashUrl(80)).PathAndQuery).Result;
        if (reply.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new InvalidOperationException("The splash URL did not pass the gate: " + reply.StatusCode);
        return client;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        try { Directory.Delete(Home, true); } catch (IOException) { }
    }
}

/// <summary>
/// Answers the native Open and Save dialogs with the next queued path (null: the user cancelled),
/// and the Yes/No/Cancel questions with the next queued answer.
/// </summary>
public class TestDialogs : INativeDialogService
{
    public Queue<string?> Paths { get; } = new();

    public string? ShowOpenFile(string title, string? defaultPath, (string Name, string[] Extensions)[] filters) =>
        Paths.Count > 0 ? Paths.Dequeue() : null;

    public string? ShowSaveFile(string title, string? defaultPath, (string Name, string[] Extensions)[] filters) =>
        Paths.Count > 0 ? Paths.Dequeue() : null;

    public Queue<NativeConfirmResult> Answers { get; } = new();

    public NativeConfirmResult ConfirmYesNoCancel(string title, string message) =>
        Answers.Count > 0 ? Answers.Dequeue() : NativeConfirmResult.Cancel;

    public NativeConfirmResult ConfirmYesNo(string title, string message) =>
        Answers.Count > 0 ? Answers.Dequeue() : NativeConfirmResult.No;
}
