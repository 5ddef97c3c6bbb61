using System.Runtime.CompilerServices;
using LorsaLio.LocalMoney.Features;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Export;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.Themes;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LorsaLio.LocalMoney;

public class Startup
{
    public IConfiguration Configuration { get; }

    public Startup(IConfiguration configuration) => Configuration = configuration;

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        services.Configure<FormOptions>(options =>
        {
            // Allows up to 1048576 form values per request instead of the framework default of
            // 1024.
            options.ValueCountLimit = 1048576;
        });

        services.AddMvc(options =>
        {
            // The no-cache filter is added to every MVC action with order 2.
            options.Filters.Add(typeof(GlobalNoCacheFilter), 2);
        });
        services.AddHostedService<AppShutdownHostedService>();

        // The install identity is a singleton that also runs as a hosted service
        services.AddSingleton<InstallIdentityService>();
        // The factory resolves the registered singleton, so the hosted service and the injected
        // service are one instance. AddHostedService<T>() would create a second one.
        services.AddHostedService(serviceProvider => serviceProvider.GetRequiredService<InstallIdentityService>());

        // One loopback session for the whole listener
        services.AddSingleton<LoopbackSession>();

        services.AddSingleton<ILoopbackAccessPolicy, LoopbackAccessPolicy>();

        // Photino window
        services.AddSingleton<PhotinoAppWindow>();
        // These three interfaces all resolve to the same PhotinoAppWindow singleton.
        services.AddSingleton<INativeDialogService>(serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<IAppWindow>(serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<IUpdatePrompt>(serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<AppUpdateService>();

        // Notices: a singleton that also runs as a hosted service
        services.AddSingleton<NoticeService>();
        // Same pattern: one NoticeService instance serves both roles.
        services.AddHostedService(serviceProvider => serviceProvider.GetRequiredService<NoticeService>());

        services.AddSingleton(Configuration);
        services.AddSingleton<IExceptionHandlerService, ExceptionHandlerService>();
        services.AddSingleton<IUserSettingsService, UserSettingsService>();
        services.AddSingleton<IMultiLanguageService, MultiLanguageService>();
        services.AddSingleton<IThemesService, ThemesService>();
        services.AddSingleton<IStatusService, StatusService>();

        // Background jobs: hosted service owns the worker lifecycle, the service singleton is the job control API
        services.AddHostedService(sp => sp.GetRequiredService<BackgroundJobsService>());
        services.AddSingleton<BackgroundJobsService>();
        services.AddSingleton<IFinanceStore, FinanceStore>();
        services.AddSingleton<IMoney97Importer, Money97Importer>();
        services.AddSingleton<IDataService, DataService>();
        services.AddSingleton<IRegisterFilterService, RegisterFilterService>();
        services.AddSingleton<ITransactionExportService, TransactionExportService>();
        services.AddSingleton<IImportRuleExchangeService, ImportRuleExchangeService>();
        services.AddSingleton<IBankStatementImportService, BankStatementImportService>();
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app)
    {
        try
        {
            // Registered first, so it wraps every middleware and endpoint after it.
            app.UseMiddleware<ExceptionHandlingMiddleware>();

            // Application assets are served without caching, so a fresh build
            // never gets a stale page built from a mix of old and new files.
            // Only a request that carries a version query may be cached long -
            // and only immutably: an unversioned caller (external links,
            // bookmarks) can never pin a stale file for a year.
            app.UseStaticFiles(new StaticFileOptions
            {
                OnPrepareResponse = context =>
                {
                    // Any "v" query key, whatever its value, turns on one-year immutable caching.
                    context.Context.Response.Headers.CacheControl =
                        context.Context.Request.Query.ContainsKey("v")
                        ? "public, max-age=31536000, immutable"
                        : "no-cache";
                }
            });

            // Declared after the static files, so static assets are served
            // before the gate checks a request.
            app.UseMiddleware<LoopbackGateMiddleware>();

            // Endpoint routing prefers literal segments over parameters. So "events", "wake",
            // "startup" and "dismiss" never reach the status index as a code.
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                // Explicit routes for the status page
                endpoints.MapControllerRoute(
                    name: "StatusEventsRoute",
                    pattern: "status/events",
                    defaults: new { controller = "status", action = "events" });

                endpoints.MapControllerRoute(
                    name: "StatusWakeRoute",
                    pattern: "status/wake",
                    defaults: new { controller = "status", action = "wake" });

                endpoints.MapControllerRoute(
                    name: "StatusStartupRoute",
                    pattern: "status/startup",
                    defaults: new { controller = "status", action = "startup" });

                endpoints.MapControllerRoute(
                    name: "StatusDismissRoute",
                    pattern: "status/dismiss",
                    defaults: new { controller = "status", action = "dismiss" });

                endpoints.MapControllerRoute(
                    name: "StatusRoute",
                    pattern: "status/{code}",
                    defaults: new { controller = "status", action = "index" });

                // "/" maps to layout/index.
                endpoints.MapControllerRoute(
                    name: "DefaultRoute",
                    pattern: "{controller=layout}/{action=index}");
            });
        }
        catch (Exception ex)
        {
            // A failure while building the pipeline is logged and rethrown, so the host does not
            // start.
            ExceptionHandlerService.ExceptionLogFile.logException(ex);
            throw;
        }
    }
}
