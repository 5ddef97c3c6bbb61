using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using LorsaLio.LocalMoney.Features;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Export;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.Themes;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Builder.Extensions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Velopack;
using Task = System.Threading.Tasks.Task;

namespace LorsaLio.LocalMoney;

public class Program
{
    /// <summary>
    /// A first argument equal to this, in any letter case, runs the app in the web browser instead
    /// of a Photino window.
    /// </summary>
    private const string NoPhotinoArgument = "nophotino";

    /// <summary>
    /// Code pages such as 1252 (Money 97 import) are there before any host is built.
    /// </summary>
    static Program() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// -1 means no port has been chosen yet. Port replaces it on first read.
    /// </summary>
    private static int _port = -1;
    private static IHost? _host = null;
    private static string? _launchDocument;
    /// <summary>
    /// 0 until the launch document is claimed, then 1 for the rest of the process.
    /// </summary>
    private static int _launchDocumentTaken;

    /// <summary>
    /// The first read picks a random start from 10000 to 19999 and takes the first free port at or
    /// above it. Every later read returns that same port.
    /// </summary>
    public static int Port =>
        _port == -1 ?
        _port = GetAvailablePort(new Random().Next(10000, 20000))
        : _port;

    public static IHost? WebHost
    {
        get { return _host; }
    }

    public static string? LaunchDocument => _launchDocument;

    /// <summary>
    /// Hands the document file handed to this process at launch to the one
    /// caller that claims it; only the first call after launch gets the path.
    /// </summary>
    public static string? TakeLaunchDocument()
    {
        // The null check comes first, so the flag is only consumed when there is a document.
        // Interlocked.Exchange lets exactly one caller see 0, even when callers race, and every
        // later call gets null.
        if (_launchDocument == null ||
            Interlocked.Exchange(ref _launchDocumentTaken, 1) != 0)
            return null;

        return _launchDocument;
    }

    /// <summary>
    /// True unless the first command line argument asks to run in the web
    /// browser instead of a Photino window.
    /// </summary>
    public static bool UsePhotinoWindow(string[] args) =>
        args.Length == 0 || !args[0].Equals(NoPhotinoArgument, StringComparison.OrdinalIgnoreCase);

    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack's hooks MUST run before anything else - before any host or
        // window. On Windows they keep the per-user file registration up to date.
        var velopack = VelopackApp.Build();
        if (OperatingSystem.IsWindows())
            velopack = AddWindowsHooks(velopack);

        velopack.Run();

        // A data file named on the command line is opened by the instance that
        // holds it; when another instance holds it, that one is activated instead.
        var windowed = UsePhotinoWindow(args);
        // In browser mode args[0] is the switch itself, so it is not treated as a document.
        var targets = windowed ? args : args.Skip(1).ToArray();
        // The first argument that resolves to an existing file wins, and any further file
        // arguments are ignored.
        var target = targets.Select(ToLocalPath).FirstOrDefault(path => path != null && File.Exists(path));

        if (target != null)
        {
            // When TryHold fails, this process only hands the file to the holder and returns
            // before any host is built.
            if (DocumentInstance.TryHold(target))
            {
                _launchDocument = target;
            }
            else
            {
                DocumentInstance.TryActivate(target, GtkActivation.LaunchStartupId());
                return;
            }
        }

        // Nothing left on the command line for the host.
        args = windowed ? Array.Empty<string>() : [args[0]];

        try
        {
            _host = CreateHostBuilder(args).Build();

            // The language service is created before the host starts.
            _ = _host.Services.GetRequiredService<IMultiLanguageService>();

            // After the reset above, args is empty when windowed and holds only the switch
            // otherwise. So this test gives the same answer as the windowed flag.
            if (!UsePhotinoWindow(args)) // use the web browser instead
            {
                // In browser mode this is done before Start, so it is already set when hosted
                // services and requests begin.
                _host.Services.GetRequiredService<PhotinoAppWindow>().MarkContentReady();
            }

            // Start returns rather than blocking, which leaves the main STA thread free for the
            // window loop below.
            _host.Start();

            // With Photino the window runs on the main STA thread.
            if (UsePhotinoWindow(args))
                _host.Services.GetRequiredService<PhotinoAppWindow>().Run();
            else
                OpenBrowser(_host.Services);

            // Once the host has shut down, ExitGuard takes over the rest of the
            // process exit.
            _host.WaitForShutdown();
            // Reached only after WaitForShutdown returns.
            ExitGuard.Start();
        }
        catch (Exception ex)
        {
            // Startup failures are logged and rethrown, and the finally block still disposes the
            // host.
            ExceptionHandlerService.ExceptionLogFile.logException(ex);
            throw;
        }
        finally
        {
            // _host is still null when Build itself threw.
            _host?.Dispose();
        }

    }

    /// <summary>
    /// Browser mode: logs the tokenised splash URL, so it can also be opened by hand, and opens
    /// the default browser at it.
    /// </summary>
    private static void OpenBrowser(IServiceProvider services)
    {
        var logger = services.GetRequiredService<ILogger<Program>>();
        var url = services.GetRequiredService<LoopbackSession>().GetBrowserSplashUrl(Port);
        logger.LogInformation("LocalMoney runs at {Url}", url);
        try
        {
            PathHelper.OpenWithDefaultApp(url);
        }
        catch (Exception e)
        {
            logger.LogWarning("Couldn't open the browser ({Type}: {Message}); open the URL above by hand.", e.GetType().Name, e.Message);
        }
    }

    /// <summary>
    /// A command line argument naming a data file, as an absolute local path.
    /// A file:// URL is turned into its local path; a bare path is made absolute.
    /// Null when the target names no local file.
    /// </summary>
    private static string? ToLocalPath(string target)
    {
        // A file: argument that is not a valid file URI yields null rather than falling through to
        // path handling.
        if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            return Uri.TryCreate(target, UriKind.Absolute, out var uri) && uri.IsFile
                ? uri.LocalPath
                : null;

        try
        {
            // A relative path resolves against the current directory of this process.
            return Path.GetFullPath(target);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return null;
        }
    }

    /// <summary>
    /// Velopack install/update/uninstall lifecycle hooks (windows-only API).
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static VelopackApp AddWindowsHooks(VelopackApp velopack) =>
        velopack
        .OnAfterInstallFastCallback(version => RegisterWithWindows(register: true))
        .OnAfterUpdateFastCallback(version => RegisterWithWindows(register: true))
        .OnBeforeUninstallFastCallback(version => RegisterWithWindows(register: false));

    /// <summary>
    /// Install and update register the app, and uninstall unregisters it. Any failure is logged and
    /// not rethrown, so it never escapes the Velopack hook.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static void RegisterWithWindows(bool register)
    {
        try
        {
            if (register)
                WindowsRegistration.Register(Environment.ProcessPath);
            else
                WindowsRegistration.Unregister();
        }
        catch (Exception e)
        {
            ExceptionHandlerService.ExceptionLogFile.logException(e);
        }
    }

    /// <summary>
    /// Reading Program.Port here fixes the port for the process, and the listener binds only to
    /// loopback 127.0.0.1.
    /// </summary>
    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureServices(services =>
            {
                // Shutdown budget for the host's graceful stop
                services.Configure<HostOptions>(options => options.ShutdownTimeout = ExitGuard.ShutdownTimeout);
            })
            .UseContentRoot(AppContext.BaseDirectory)
            .ConfigureServices(
                services =>
                {
                    // Registered after the defaults, so this IHostLifetime is the one resolved in
                    // place of the console lifetime.
                    if (UsePhotinoWindow(args)) // running windowed - not in a web browser
                        services.AddSingleton<IHostLifetime, PhotinoHostLifetime>();
                })
            .ConfigureWebHostDefaults(webBuilder => webBuilder
                .UseContentRoot(AppContext.BaseDirectory)
                .UseWebRoot(Path.Combine(AppContext.BaseDirectory, "wwwroot"))
                .UseStartup<Startup>()
                .UseUrls("http://127.0.0.1:" + Program.Port)
                .ConfigureKestrel(options =>
                    {
                        // Local connections are kept open; they end with the process.
                        options.Limits.KeepAliveTimeout = System.Threading.Timeout.InfiniteTimeSpan;

                        // No minimum data rate for responses
                        options.Limits.MinResponseDataRate = null;
                    }));

    /// <summary>
    /// Collects the ports at or above startingPort used by TCP connections, TCP listeners and UDP
    /// listeners, then returns the first port not among them. Example: start 12000 with 12000 and
    /// 12001 in use gives 12002.
    /// </summary>
    private static int GetAvailablePort(int startingPort)
    {
        List<int> portArray = [];

        IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

        // Ignore active connections
        TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
        portArray.AddRange(from n in connections
                           where n.LocalEndPoint.Port >= startingPort
                           select n.LocalEndPoint.Port);

        // Ignore active tcp listners (WCF Service, Estbalished Tcp swcket connection to server etc.,)
        IPEndPoint[] endPoints = properties.GetActiveTcpListeners();
        portArray.AddRange(from n in endPoints
                           where n.Port >= startingPort
                           select n.Port);

        // Ignore active UDP listeners
        endPoints = properties.GetActiveUdpListeners();
        portArray.AddRange(from n in endPoints
                           where n.Port >= startingPort
                           select n.Port);

        portArray.Sort();

        // The bound is exclusive, so port 65535 is never returned.
        for (int i = startingPort; i < UInt16.MaxValue; i++)
            if (!portArray.Contains(i))
                return i;

        // 0 when every port from startingPort to 65534 is in use.
        return 0;
    }

    /// <summary>
    /// The full application version
    /// </summary>
    public static string GetFullVersion()
    {
        var assembly = Assembly.GetEntryAssembly();
        var name = assembly?.GetName();

        // Empty string when there is no entry assembly or no version.
        return name?.Version?.ToString() ?? "";
    }

    /// <summary>
    /// The application version without the 4th part, as window title
    /// </summary>
    public static string GetAppTitle()
    {
        var assembly = Assembly.GetEntryAssembly();
        var name = assembly?.GetName();
        var version = name?.Version;
        var versionName = version == null ? "" : version.ToString(3);

        return "LocalMoney V " + versionName;
    }

    /// <summary>
    /// Native window title: the document's file name when one is given,
    /// otherwise the application title.
    /// </summary>
    public static string GetWindowTitle(string? documentFileName)
    {
        // Both null and empty fall back to the application title.
        if (string.IsNullOrEmpty(documentFileName))
            return GetAppTitle();

        return documentFileName;
    }

}
