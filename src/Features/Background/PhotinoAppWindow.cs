/*
 * Hosts the app's native Photino window and answers the app's requests for file dialogs,
 * confirmations, notes and an accounts-file backup on close. Run builds the window from the saved
 * geometry, loads the loopback session's splash URL, then blocks in WaitForClose. Meanwhile a
 * thread-pool worker polls the ready-check URL, resolves the data service, marks content ready,
 * sets the title and starts the update service. The closing handler asks about unsaved changes and
 * offers a backup, then saves geometry and stops the host, while a host stop closes the window.
 * Three int flags, read and written through Volatile and Interlocked, coordinate shutdown,
 * readiness and a single close prompt; dialog calls reach the UI thread through InvokeOnUi.
 */
#pragma warning disable CA1416
using System.Drawing;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Themes;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Photino.NET;

namespace LorsaLio.LocalMoney.Features.Background;

public class PhotinoAppWindow : INativeDialogService, IAppWindow, IUpdatePrompt
{
    private readonly ILogger<PhotinoAppWindow> _logger;
    private readonly IExceptionHandlerService _exceptionHandlerService;
    private readonly IHostApplicationLifetime _hostApplicationLifetime;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IThemesService _themesService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly LoopbackSession _loopbackSession;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null until LoadMvcWhenReady resolves it after the ready check; the close handler, title and
    /// backup code all treat null as "no document loaded".
    /// </summary>
    private IDataService _dataService;
    /// <summary>
    /// Assigned in Run only after the window is built and its first page loaded; until then every
    /// public dialog method returns its empty, null or Cancel result.
    /// </summary>
    private PhotinoWindow _photinoWindow;
    /// <summary>
    /// 0/1 flag set once by RequestHostShutdown; the closing handler reads it to let the window
    /// close without prompts.
    /// </summary>
    private int _shutdownStarted;
    /// <summary>
    /// 0/1 flag that becomes 1 after the ready check succeeds or MarkContentReady is called;
    /// nothing resets it to 0.
    /// </summary>
    private int _contentReady;
    /// <summary>
    /// 0/1 flag held at 1 while the closing handler runs its prompts.
    /// </summary>
    private int _closePromptActive;

    public PhotinoAppWindow(
        ILogger<PhotinoAppWindow> logger,
        IExceptionHandlerService exceptionHandlerService,
        IHostApplicationLifetime hostApplicationLifetime,
        IUserSettingsService userSettingsService,
        IThemesService themesService,
        IMultiLanguageService multiLanguageService,
        LoopbackSession loopbackSession,
        IServiceProvider serviceProvider
    )
    {
        _logger = logger;
        _exceptionHandlerService = exceptionHandlerService;
        _hostApplicationLifetime = hostApplicationLifetime;
        _userSettingsService = userSettingsService;
        _themesService = themesService;
        _multiLanguageService = multiLanguageService;
        _loopbackSession = loopbackSession;
        _serviceProvider = serviceProvider;
    }

    public void Run()
    {
        // Disable returns a value only on failure; the property pattern binds it for the warning,
        // and startup continues either way.
        if (WebViewStatusBar.Disable() is { } statusBarFailure)
        {
            _logger.LogWarning(
                "Couldn't hide link addresses in the window: {Error}",
                statusBarFailure
            );
        }

        // Windows gets the .ico file and other platforms the 256 px PNG, both beside the binaries;
        // the icon is applied later only if that file exists.
        string defaultIconPath = Path.Combine(
            AppContext.BaseDirectory,
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? "LocalMoney.ico"
                : "LocalMoney_256.png"
        );

        PhotinoWindow newWindow;

        try
        {
            // Explicit left, top and size from user settings replace the OS defaults; the context
            // menu and dev tools are on only in debug builds. The created handler queues
            // LoadMvcWhenReady on the thread pool so its blocking HTTP polling runs off the thread
            // that raised the event.
            newWindow = new PhotinoWindow(null)
                .SetLogVerbosity(0)
                .SetTitle(Program.GetWindowTitle(null))
                .SetUseOsDefaultSize(false)
                .SetUseOsDefaultLocation(false)
                .SetLeft(_userSettingsService.UserSettings.WindowLeft)
                .SetTop(_userSettingsService.UserSettings.WindowTop)
                .SetSize(_userSettingsService.UserSettings.WindowSize)
                .SetMaximized(_userSettingsService.UserSettings.WindowState == WindowState.Maxmimized)
                .SetMinimized(_userSettingsService.UserSettings.WindowState == WindowState.Minimized)
                .SetContextMenuEnabled(EnvironmentHelper.IsDebug)
                .SetDevToolsEnabled(EnvironmentHelper.IsDebug)
                .SetFileSystemAccessEnabled(false)
                .RegisterWindowCreatedHandler(
                    (object _, EventArgs _) =>
                        ThreadPool.QueueUserWorkItem(_ => LoadMvcWhenReady())
                );
        }
        catch (Exception exception) when (MissingWebKitNotice.TryHandle(exception, _multiLanguageService))
        {
            // The exception filter runs this catch only when TryHandle returns true; any other
            // construction failure propagates out of Run. Here the host is stopped and no window
            // is shown.
            RequestHostShutdown();
            return;
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // On Windows the web view's temporary files go to
            // LocalApplicationData\LocalMoney\Photino, which is created first so the path exists.
            string userDataPath = GetWindowsPhotinoUserDataPath();
            Directory.CreateDirectory(userDataPath);
            newWindow.SetTemporaryFilesPath(userDataPath);
            newWindow.SetNotificationsEnabled(false);
        }

        if (File.Exists(defaultIconPath))
        {
            newWindow.SetIconFile(defaultIconPath);
        }

        newWindow.Load(new Uri(_loopbackSession.GetSplashUrl(Program.Port)));

        _photinoWindow = newWindow;


        // Activations reported through DocumentInstance bring this window forward via
        // BringToFront.
        DocumentInstance.OnActivated(BringToFront);

        // Returning true cancels the close and returning false lets it proceed.
        _photinoWindow.WindowClosingHandler = (_, _) =>
        {
            // Once shutdown has started, whether from an accepted close or the startup failure
            // path, the window closes without prompts, though geometry is still saved.
            if (Volatile.Read(ref _shutdownStarted) == 1)
            {
                SaveWindowGeometry();
                return false;
            }

            // A second close request while a prompt is still up is ignored.
            if (Interlocked.CompareExchange(ref _closePromptActive, 1, 0) != 0)
            {
                return true;
            }

            try
            {
                // The unsaved-changes check comes first, and declining to leave cancels the close.
                // It is skipped while _dataService is still null, i.e. before content has loaded.
                if (_dataService != null &&
                    !UnsavedChanges.ConfirmLeave(
                        _dataService,
                        this,
                        _multiLanguageService,
                        _exceptionHandlerService,
                        _logger,
                        true))
                {
                    return true;
                }

                // The backup offer comes second; it returns false when the user cancels, picks no
                // path, or a requested backup cannot proceed, which keeps the window open.
                if (!OfferAccountsFileBackup())
                {
                    return true;
                }

                // Geometry is saved before RequestHostShutdown sets _shutdownStarted, so any later
                // pass through this handler lets the window close straight away.
                SaveWindowGeometry();
                RequestHostShutdown();
                return false;
            }
            finally
            {
                // Runs on every exit, including exceptions from the prompts, so a later close
                // request can prompt again.
                Interlocked.Exchange(ref _closePromptActive, 0);
            }
        };
        // Stopping the host by any route closes the window through CloseWindowFromHost.
        _hostApplicationLifetime.ApplicationStopping.Register(CloseWindowFromHost);

        // Blocks until the window is gone; the shutdown request after it covers closes that
        // bypassed the handler. The native library is first loaded here, when the window is made.
        try
        {
            _photinoWindow.WaitForClose();
        }
        catch (Exception exception) when (MissingWebKitNotice.TryHandle(exception, _multiLanguageService))
        {
        }
        // Reached after every return from WaitForClose, including the swallowed WebKit case;
        // repeated calls are harmless because RequestHostShutdown acts only once.
        RequestHostShutdown();
    }

    /// <summary>
    /// Written from the thread-pool worker and read from other threads, hence the volatile read.
    /// </summary>
    public bool IsContentReady => Volatile.Read(ref _contentReady) == 1;

    public void MarkContentReady()
    {
        Volatile.Write(ref _contentReady, 1);
    }

    /// <summary>
    /// Does nothing before the window exists. Failures are only logged as warnings, unlike the
    /// dialog methods, which pass errors to the exception handler.
    /// </summary>
    public void BringToFront(string startupId)
    {
        if (_photinoWindow == null)
        {
            return;
        }

        try
        {
            InvokeOnUi(
                () =>
                {
                    if (_photinoWindow.Minimized)
                    {
                        _photinoWindow.SetMinimized(false);
                    }

                    // On Linux, when GtkActivation.Present returns true, the TopMost toggle below
                    // is skipped.
                    if (OperatingSystem.IsLinux() && GtkActivation.Present(startupId))
                    {
                        return;
                    }

                    // Toggling TopMost forces the window manager to grant focus.
                    _photinoWindow.SetTopMost(true);
                    _photinoWindow.SetTopMost(false);
                }
            );
        }
        catch (Exception exception)
        {
            _logger.LogWarning(
                "Couldn't bring the window to front: {Error}",
                exception.Message
            );
        }
    }

    public void ApplyDocumentTitle()
    {
        // Null when no document is open, so the title matches the startup title; for a CurrentPath
        // of /data/home.lmoney the title gets "home.lmoney".
        string documentFileName =
            _dataService is { HasDocument: true } ? Path.GetFileName(_dataService.CurrentPath) : null;
        string windowTitle = Program.GetWindowTitle(documentFileName);

        if (_photinoWindow == null)
        {
            return;
        }

        try
        {
            // Marshalled with Invoke because callers include the thread-pool worker in
            // LoadMvcWhenReady.
            _photinoWindow.Invoke(() => _photinoWindow.SetTitle(windowTitle));
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }
    }

    /// <summary>
    /// Maximized is checked before Minimized, and size and position are recorded only in the
    /// restored state, so a maximized or minimized window keeps the last restored bounds for the
    /// next launch. Errors go to the exception handler so that closing continues.
    /// </summary>
    private void SaveWindowGeometry()
    {
        try
        {
            if (_photinoWindow == null)
            {
                return;
            }

            if (_photinoWindow.Maximized)
            {
                _userSettingsService.UserSettings.WindowState = WindowState.Maxmimized;
            }
            else if (_photinoWindow.Minimized)
            {
                _userSettingsService.UserSettings.WindowState = WindowState.Minimized;
            }
            else
            {
                _userSettingsService.UserSettings.WindowState = WindowState.Restored;                
                _userSettingsService.UserSettings.WindowSize =
                    new Size(_photinoWindow.Width, _photinoWindow.Height);
                _userSettingsService.UserSettings.WindowLeft = _photinoWindow.Left;
                _userSettingsService.UserSettings.WindowTop = _photinoWindow.Top;
            }

            _userSettingsService.Save();
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }
    }

    private void RequestHostShutdown()
    {
        // Exchange returns the previous value, so only the first caller, the one that moves it
        // from 0 to 1, calls StopApplication.
        if (Interlocked.Exchange(ref _shutdownStarted, 1) == 0)
        {
            _hostApplicationLifetime.StopApplication();
        }
    }

    private void CloseWindowFromHost()
    {
        try
        {
            // Runs as an ApplicationStopping callback; errors are only logged so the host's stop
            // sequence is not interrupted.
            _photinoWindow?.Close();
        }
        catch (Exception exception)
        {
            _logger.LogError("{0}: {1}", exception.GetType().Name, exception.Message);
        }
    }

    /// <summary>
    /// The data service is assigned before the content flag is published, and the title is applied
    /// after it so it can include the open document's name. An OperationCanceledException means the
    /// host is stopping and is ignored.
    /// </summary>
    private void LoadMvcWhenReady()
    {
        try
        {
            WaitUntilHttpOk(_loopbackSession.GetReadyCheckUrl(Program.Port));
            _dataService = _serviceProvider.GetRequiredService<IDataService>();
            Volatile.Write(ref _contentReady, 1);
            ApplyDocumentTitle();
            _serviceProvider.GetRequiredService<AppUpdateService>().Begin();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }
    }

    /// <summary>
    /// Each request carries the session cookie and times out after 2 s. Non-success codes, network
    /// errors and per-request timeouts are swallowed, followed by a 250 ms pause. For example, a
    /// server that answers after 1 s is hit about four or five times. A per-request timeout does
    /// not match the filter unless stopping was requested, so only host cancellation is rethrown.
    /// </summary>
    private void WaitUntilHttpOk(string url)
    {
        using HttpClient client = new() { Timeout = TimeSpan.FromSeconds(2) };
        client.DefaultRequestHeaders.TryAddWithoutValidation(
            "Cookie",
            LoopbackSession.CookieName + "=" + _loopbackSession.CookieValue);

        while (!_hostApplicationLifetime.ApplicationStopping.IsCancellationRequested)
        {
            try
            {
                using HttpResponseMessage response =
                    client.GetAsync(url, _hostApplicationLifetime.ApplicationStopping).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    return;
                }
            }
            catch (OperationCanceledException) when (_hostApplicationLifetime.ApplicationStopping.IsCancellationRequested)
            {
                throw;
            }
            catch
            {
            }

            Thread.Sleep(250);
        }

        // Reached when stopping is observed between attempts, so the caller sees a cancellation
        // rather than a normal return.
        throw new OperationCanceledException();
    }

    private static string GetWindowsPhotinoUserDataPath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "LocalMoney",
            "Photino");
    }

    /// <summary>
    /// Builds a self-contained splash page coloured by the current theme. Appending "33" to the
    /// foreground gives an 8-digit hex colour with alpha, e.g. #ffffff33 for the dark theme, which
    /// draws the faint spinner ring. The script polls /status/startup every 250 ms and moves to '/'
    /// on the first OK response; location.replace keeps the splash out of history.
    /// </summary>
    public string GetSplashHtml()
    {
        GetSplashColors(out string backgroundColor, out string foregroundColor);

        return
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>"
            + "<style>html,body{margin:0;width:100%;height:100%;background:" + backgroundColor + ";"
            + "color:" + foregroundColor + ";display:flex;align-items:center;justify-content:center;"
            + "font-family:system-ui,sans-serif}.loaderWrapper{text-align:center}"
            + ".spinner{width:32px;height:32px;margin:0 auto 8px;border:3px solid " + foregroundColor + "33;"
            + "border-top-color:" + foregroundColor + ";border-radius:50%;animation:spin .8s linear infinite}"
            + "@keyframes spin{to{transform:rotate(360deg)}}</style></head><body><div class=\"loaderWrapper\">"
            + "<div class=\"spinner\"></div><div>Loading...</div></div><script>(function poll(){fetch('/status/startup')"
            + ".then(function(r){if(r.ok)location.replace('/');else setTimeout(poll,250);}).catch(function(){setTimeout(poll,250);});})();</script></body></html>";
    }

    private void GetSplashColors(out string background, out string foreground)
    {
        // A null theme or an unknown code falls back to a black-on-white page.
        switch (_themesService.CurrentTheme?.Code)
        {
            case "dark":
                background = "#191c21";
                foreground = "#ffffff";
                break;
            case "light":
                background = "#e8e7eb";
                foreground = "#0c0c0d";
                break;
            default:
                background = "#ffffff";
                foreground = "#000000";
                break;
        }
    }

    /// <summary>
    /// Returns null when there is no window, the dialog is cancelled, or anything throws. On Linux
    /// the GTK dialog runs on the UI thread via Invoke; elsewhere Photino's dialog is called with
    /// multi-select off and only the first entry is used.
    /// </summary>
    public string ShowOpenFile(string title, string defaultPath, (string Name, string[] Extensions)[] filters)
    {
        if (_photinoWindow == null)
        {
            return null;
        }

        try
        {
            // The default path may name a file or a folder; it is reduced to an existing folder or
            // the user folder.
            string folder = ToDialogDirectory(defaultPath);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                string gtkResult = null;
                _photinoWindow.Invoke(() =>
                    gtkResult = GtkFileDialog.ShowOpen(title, folder, filters));
                return gtkResult;
            }

            string[] chosen = _photinoWindow.ShowOpenFile(title, folder, false, filters);
            return chosen is { Length: > 0 } ? chosen[0] : null;
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
            return null;
        }
    }

    public string ShowSaveFile(string title, string defaultPath, (string Name, string[] Extensions)[] filters)
    {
        if (_photinoWindow == null)
        {
            return null;
        }

        try
        {
            // Splits the path into a folder and a file name so the native dialogs can prefill
            // both.
            SplitSavePath(defaultPath, out string folder, out string fileName);

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                string gtkResult = null;
                _photinoWindow.Invoke(() =>
                    gtkResult = GtkFileDialog.Show(title, folder, fileName, filters));
                return gtkResult;
            }

            // Windows uses its own save dialog, which gets the suggested file name; on other
            // non-Linux platforms Photino's dialog receives only the folder.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return ShowWindowsSaveFile(title, folder, fileName, filters);
            }

            return _photinoWindow.ShowSaveFile(title, folder, filters);
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
            return null;
        }
    }

    public NativeConfirmResult ConfirmYesNoCancel(string title, string message)
    {
        return Confirm(title, message, PhotinoDialogButtons.YesNoCancel);
    }

    public NativeConfirmResult ConfirmYesNo(string title, string message)
    {
        return Confirm(title, message, PhotinoDialogButtons.YesNo);
    }

    /// <summary>
    /// True only for Yes; No, Cancel, a missing window or an error all count as a refusal.
    /// </summary>
    public bool AgreeToRestart(string title, string message)
    {
        return ConfirmYesNo(title, message) == NativeConfirmResult.Yes;
    }

    /// <summary>
    /// Shows an informational message with a single OK button; errors go to the exception handler
    /// and are not rethrown.
    /// </summary>
    public void ShowNote(string title, string message)
    {
        if (_photinoWindow == null)
        {
            return;
        }

        try
        {
            InvokeOnUi(() =>
                _photinoWindow.ShowMessage(
                    title,
                    message,
                    PhotinoDialogButtons.Ok,
                    PhotinoDialogIcon.Info));
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }
    }

    /// <summary>
    /// The result starts at Cancel so the mapping has a value even if the lambda never assigns it.
    /// Ok and Yes map to Yes, No maps to No, and anything else, as well as a missing window or an
    /// exception, maps to Cancel.
    /// </summary>
    private NativeConfirmResult Confirm(string title, string message, PhotinoDialogButtons buttons)
    {
        if (_photinoWindow == null)
        {
            return NativeConfirmResult.Cancel;
        }

        try
        {
            PhotinoDialogResult result = PhotinoDialogResult.Cancel;
            InvokeOnUi(() => result = _photinoWindow.ShowMessage(
                title,
                message,
                buttons,
                PhotinoDialogIcon.Question));

            if (result == PhotinoDialogResult.Ok || result == PhotinoDialogResult.Yes)
            {
                return NativeConfirmResult.Yes;
            }

            if (result == PhotinoDialogResult.No)
            {
                return NativeConfirmResult.No;
            }

            return NativeConfirmResult.Cancel;
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
            return NativeConfirmResult.Cancel;
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private string ShowWindowsSaveFile(
        string title,
        string folder,
        string fileName,
        (string Name, string[] Extensions)[] filters)
    {
        string picked = null;
        Exception failure = null;

        // The exception is captured inside the UI lambda so it can be handled on the calling
        // thread. On failure the method falls back to Photino's save dialog, which does not
        // prefill the file name.
        InvokeOnUi(() =>
        {
            try
            {
                IntPtr ownerHandle =
                    _photinoWindow == null ? IntPtr.Zero : _photinoWindow.WindowHandle;
                picked = WindowsSaveFileDialog.Show(ownerHandle, title, folder, fileName, filters);
            }
            catch (Exception exception)
            {
                failure = exception;
            }
        });

        if (failure == null)
        {
            return picked;
        }

        _exceptionHandlerService.HandleException(failure, _logger);
        return _photinoWindow.ShowSaveFile(title, folder, filters);
    }

    /// <summary>
    /// Returns true to let the close proceed and false to keep the app open. It is skipped when
    /// there is no document, no session change, or the accounts file no longer exists. With
    /// BackupOnExit set and a stored path, the backup is copied without a prompt; otherwise the
    /// user is asked.
    /// </summary>
    public bool OfferAccountsFileBackup()
    {
        // Returned when a later step fails. It stays true on the automatic path, so a failed
        // silent backup does not block closing, and turns false once the user has cancelled or
        // chosen Yes.
        bool saveResult = true;

        try
        {
            if (_dataService is not { HasDocument: true } || !_dataService.SessionChanged)
            {
                return true;
            }

            string accountsPath = _dataService.CurrentPath;

            if (string.IsNullOrWhiteSpace(accountsPath) || !File.Exists(accountsPath))
            {
                return true;
            }

            DocumentSettings settings = _dataService.GetCommittedSettings();
            bool backupOnExit = settings.BackupOnExit;
            bool keepOldVersions = settings.BackupKeepOldVersions;
            string storedBackupPath = settings.BackupPath;

            string backupPath;

            if (backupOnExit && !string.IsNullOrWhiteSpace(storedBackupPath))
            {
                backupPath = storedBackupPath;
            }
            else
            {
                NativeBackupPromptResult prompt = ShowBackupPrompt(backupOnExit, keepOldVersions);

                if (!prompt.Shown)
                {
                    // The prompt could not be shown; report it and let the close go on without a backup.
                    Alert(_multiLanguageService.GetValue("documents/backupFailed"));
                    return true;
                }

                backupOnExit = prompt.BackupOnExit;
                keepOldVersions = prompt.KeepOldVersions;

                // Compares the prompt's check boxes with the committed settings so they are
                // written only when the user changed them.
                bool settingsChanged =
                    backupOnExit != settings.BackupOnExit ||
                    keepOldVersions != settings.BackupKeepOldVersions;

                if (prompt.Choice == BackupPromptChoice.Cancel)
                {
                    // Cancel keeps the app open; changed check boxes are still saved.
                    saveResult = false;

                    if (settingsChanged)
                    {
                        // A null path with updatePath false commits only the two flags and leaves
                        // the stored backup path as it was.
                        TryCommitBackupSettings(backupOnExit, keepOldVersions, backupPath: null, updatePath: false);
                    }

                    return false;
                }

                if (prompt.Choice == BackupPromptChoice.No)
                {
                    if (settingsChanged)
                    {
                        TryCommitBackupSettings(
                            backupOnExit, keepOldVersions, backupPath: null, updatePath: false);
                    }

                    // No backup is made, but the session-changed mark is cleared, so a repeated
                    // call returns true at the first check.
                    _dataService.ClearSessionChanged();
                    return true;
                }

                // From here on, for the Yes choice, failures keep the app open so the requested
                // backup is not silently lost.
                saveResult = false;
                backupPath = PickBackupPath(accountsPath, storedBackupPath);

                if (string.IsNullOrEmpty(backupPath))
                {
                    if (settingsChanged)
                    {
                        TryCommitBackupSettings(
                            backupOnExit, keepOldVersions, backupPath: null, updatePath: false);
                    }

                    return false;
                }

                // The flags and the chosen path are committed together. If that fails, only the
                // flags are retried when they changed, and the close is cancelled.
                if (!TryCommitBackupSettings(
                        backupOnExit, keepOldVersions, backupPath, updatePath: true))
                {
                    if (settingsChanged)
                    {
                        TryCommitBackupSettings(
                            backupOnExit, keepOldVersions, backupPath: null, updatePath: false);
                    }

                    return false;
                }
            }

            backupPath = FinanceStore.EnsureFileExtension(Path.GetFullPath(backupPath));

            // Refuses to copy the file onto itself; the result is true on the automatic path and
            // false after a prompt.
            if (AccountsFileBackup.IsSameFile(accountsPath, backupPath))
            {
                Alert(_multiLanguageService.GetValue("documents/backupSameFile"));
                return saveResult;
            }

            // When versionPath comes back non-empty it is logged as a second file created
            // alongside the backup.
            AccountsFileBackup.Copy(accountsPath, backupPath, keepOldVersions, out string versionPath);
            _dataService.ClearSessionChanged();

            _logger.LogInformation(
                "Created accounts file backup {FileName}",
                Path.GetFileName(backupPath));

            if (!string.IsNullOrEmpty(versionPath))
            {
                _logger.LogInformation(
                    "Created accounts file backup version {FileName}",
                    Path.GetFileName(versionPath));
            }

            return true;
        }
        catch (Exception exception)
        {
            // Any failure is handled and reported to the user, and the close follows saveResult.
            _exceptionHandlerService.HandleException(exception, _logger);
            Alert(_multiLanguageService.GetValue("documents/backupFailed"));
            return saveResult;
        }
    }

    /// <summary>
    /// Wraps the data service commit. On failure it alerts with the returned error key, or with the
    /// generic save-failed text when no key is given, and returns false.
    /// </summary>
    private bool TryCommitBackupSettings(
        bool backupOnExit,
        bool keepOldVersions,
        string backupPath,
        bool updatePath)
    {
        if (_dataService.TryCommitBackupSettings(
                backupOnExit, keepOldVersions, backupPath, updatePath, out string errorKey))
        {
            return true;
        }

        Alert(_multiLanguageService.GetValue(
            string.IsNullOrEmpty(errorKey) ? "documents/saveFailed" : errorKey));
        return false;
    }

    /// <summary>
    /// Creates the suggested folder before the dialog opens. If the user cancels,
    /// DeleteDirectoryIfEmpty is given that folder and whether this call created it. A failure to
    /// create the folder is handled, and the dialog is still shown.
    /// </summary>
    private string PickBackupPath(string accountsPath, string storedPath)
    {
        string suggestedPath = AccountsFileBackup.SuggestPath(accountsPath, storedPath);
        string suggestedFolder = Path.GetDirectoryName(suggestedPath);
        bool folderCreated = false;

        try
        {
            folderCreated = AccountsFileBackup.TryCreateDirectory(suggestedFolder);
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }

        string pickedPath = ShowSaveFile(
            _multiLanguageService.GetValue("documents/backupDialogTitle"),
            suggestedPath,
            AccountsFileFilters());

        if (string.IsNullOrEmpty(pickedPath))
        {
            AccountsFileBackup.DeleteDirectoryIfEmpty(suggestedFolder, folderCreated);
        }

        return pickedPath;
    }

    private NativeBackupPromptResult ShowBackupPrompt(bool backupOnExit, bool keepOldVersions)
    {
        if (_photinoWindow == null)
        {
            // The default result is what the caller treats as a prompt that was not shown; a
            // failure inside the UI lambda also returns it.
            return default;
        }

        NativeBackupPromptResult result = default;
        Exception failure = null;

        InvokeOnUi(() =>
        {
            try
            {
                // The handle exists only on Windows; the GTK prompt is shown without an owner.
                IntPtr ownerHandle = OperatingSystem.IsWindows() ? _photinoWindow.WindowHandle : IntPtr.Zero;

                result = NativeBackupPrompt.Show(
                    ownerHandle,
                    _multiLanguageService.GetValue("documents/backupPromptTitle"),
                    _multiLanguageService.GetValue("documents/backupPromptMessage"),
                    _multiLanguageService.GetValue("documents/backupAlways"),
                    _multiLanguageService.GetValue("documents/backupKeepOldVersions"),
                    _multiLanguageService.GetValue("forms/yesButton"),
                    _multiLanguageService.GetValue("forms/noButton"),
                    _multiLanguageService.GetValue("forms/cancelButton"),
                    backupOnExit,
                    keepOldVersions);
            }
            catch (Exception exception)
            {
                failure = exception;
            }
        });

        if (failure != null)
        {
            _exceptionHandlerService.HandleException(failure, _logger);
            return default;
        }

        return result;
    }

    private void Alert(string message)
    {
        // An empty message, as well as a missing window, shows nothing. Messages use an error icon
        // under the backup prompt's title.
        if (_photinoWindow == null || string.IsNullOrEmpty(message))
        {
            return;
        }

        try
        {
            string title = _multiLanguageService.GetValue("documents/backupPromptTitle");

            InvokeOnUi(() =>
                _photinoWindow.ShowMessage(
                    title,
                    message,
                    PhotinoDialogButtons.Ok,
                    PhotinoDialogIcon.Error));
        }
        catch (Exception exception)
        {
            _exceptionHandlerService.HandleException(exception, _logger);
        }
    }

    private void InvokeOnUi(Action action)
    {
        // Calls made on an STA thread run directly; calls from other threads are
        // marshalled onto the window's thread.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            action();
            return;
        }

        // Callers check _photinoWindow for null before getting here.
        _photinoWindow.Invoke(action);
    }

    /// <summary>
    /// Localized labels; the first filter limits the dialog to "lmoney" files and the second, "*",
    /// shows all files.
    /// </summary>
    private (string Name, string[] Extensions)[] AccountsFileFilters()
    {
        return
        [
            (_multiLanguageService.GetValue("documents/filterAccounts"), ["lmoney"]),
            (_multiLanguageService.GetValue("documents/filterAll"), ["*"])
        ];
    }

    /// <summary>
    /// An empty path gives the user folder and the default name, and an existing folder gives that
    /// folder and the default name. For "/x/y/b.lmoney" with /x/y present, the result is ("/x/y",
    /// "b.lmoney"); if /x/y is missing it becomes (user folder, "b.lmoney"). A path ending in a
    /// separator has an empty name, which becomes the default.
    /// </summary>
    private static void SplitSavePath(string defaultPath, out string folder, out string fileName)
    {
        if (string.IsNullOrWhiteSpace(defaultPath))
        {
            folder = UserSettingsService.GetUserFolder();
            fileName = FinanceStore.DefaultFileName;
            return;
        }

        if (Directory.Exists(defaultPath))
        {
            folder = defaultPath;
            fileName = FinanceStore.DefaultFileName;
            return;
        }

        folder = Path.GetDirectoryName(defaultPath);
        fileName = Path.GetFileName(defaultPath);

        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
        {
            folder = UserSettingsService.GetUserFolder();
        }

        if (string.IsNullOrEmpty(fileName))
        {
            fileName = FinanceStore.DefaultFileName;
        }
    }

    /// <summary>
    /// Same fallbacks as SplitSavePath but returns only a folder: an existing folder as given, else
    /// its existing parent, else the user folder.
    /// </summary>
    private static string ToDialogDirectory(string defaultPath)
    {
        if (string.IsNullOrWhiteSpace(defaultPath))
        {
            return UserSettingsService.GetUserFolder();
        }

        if (Directory.Exists(defaultPath))
        {
            return defaultPath;
        }

        string parent = Path.GetDirectoryName(defaultPath);

        return !string.IsNullOrEmpty(parent) && Directory.Exists(parent)
            ? parent
            : UserSettingsService.GetUserFolder();
    }
}
