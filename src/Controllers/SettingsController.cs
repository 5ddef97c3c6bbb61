/*
 * Serves the settings popup. A GET builds the view model from the saved user settings and, when a
 * document is open, from its document settings. A POST validates the form, saves the document
 * settings and then the user settings, and then either closes the popup with the status model or
 * redraws it. A failed validation goes through SaveResult, which picks the highlighted field and
 * tab from the error key and redraws the posted values through BuildViewModel. BrowseBackupPath
 * opens a native save dialog for a backup file and creates the suggested folder for it, removing
 * that folder again when it stays empty.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class SettingsController : Controller
{
    private readonly ILogger<SettingsController> _logger;
    private readonly IExceptionHandlerService _exceptionHandlerService;
    private readonly IDataService _dataService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IStatusService _statusService;
    private readonly INativeDialogService _nativeDialogService;
    private readonly AppUpdateService _appUpdateService;

    public SettingsController(ILogger<SettingsController> logger, IExceptionHandlerService exceptionHandlerService,
        IDataService dataService, IUserSettingsService userSettingsService,
        IMultiLanguageService multiLanguageService, IStatusService statusService,
        INativeDialogService nativeDialogService, AppUpdateService appUpdateService)
    {
        _logger = logger;
        _exceptionHandlerService = exceptionHandlerService;
        _dataService = dataService;
        _userSettingsService = userSettingsService;
        _multiLanguageService = multiLanguageService;
        _statusService = statusService;
        _nativeDialogService = nativeDialogService;
        _appUpdateService = appUpdateService;
    }

    [HttpGet]
    public IActionResult Index(string popupId, string tab)
    {
        // With no form and no error, every value comes from the stored settings.
        return PartialView(BuildViewModel(popupId, tab, null, null, null, null));
    }

    /// <summary>
    /// Triggers an update check. Returns the refreshed status so the status bar reflects
    /// the result immediately.
    /// </summary>
    [HttpGet]
    public IActionResult CheckForUpdates()
    {
        _appUpdateService.CheckNow();
        return Ok(_statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Index(SettingsForm form)
    {
        // A missing form is replaced with a new one so that later member access does not
        // dereference null.
        if (form == null)
            form = new SettingsForm();

        // Validated before anything else, because the limit is unwrapped below with the
        // null-forgiving operator and needs a value from 1 to 20.
        if (!IsRecentDocumentLimitValid(form.RecentDocumentLimit))
            return SaveResult(form, "settings/validation/recentDocumentLimit", null);

        var documentChanged = false;
        // Document settings are only saved when a document is open. A failure returns before any
        // user setting changes and passes errorKey and invalidIndex on to SaveResult.
        if (_dataService.HasDocument)
        {
            if (!_dataService.TrySaveDocumentSettings(ToCurrencyEdits(form.Currencies), form.RecipientRequired,
                form.MainCategoryRequired, form.BackupOnExit, form.BackupKeepOldVersions, form.BackupPath,
                out var errorKey, out var invalidIndex))
                return SaveResult(form, errorKey, invalidIndex);

            // Marks that the register views may need redrawing after the save below.
            documentChanged = true;
        }

        var settings = _userSettingsService.UserSettings;
        settings.AutoSaveOnModifications = form.AutoSaveOnModifications;
        settings.AutoSaveOnExit = form.AutoSaveOnExit;
        settings.PlayCashierSound = form.PlayCashierSound;
        // The update and news options are only taken from the form when their features can be
        // checked; otherwise the stored value stays.
        if (AppUpdateService.CanCheck())
            settings.AutomaticallyCheckForUpdates = form.AutomaticallyCheckForUpdates;
        if (NoticeService.CanCheck())
            settings.ShowNews = form.ShowNews;
        settings.RecentDocumentLimit = form.RecentDocumentLimit!.Value;
        // The result of trimming under the new limit decides whether the main navigation is
        // refreshed below.
        var trimmedHistory = settings.TrimRecentDocuments();
        var regionalFormat = NormalizeRegionalFormat(form.RegionalFormat);
        // A stored null is compared as empty, so an unchanged automatic choice does not count as a
        // change; the match is case-sensitive after normalization.
        var regionalFormatChanged = !string.Equals(regionalFormat, settings.RegionalFormat ?? string.Empty, StringComparison.Ordinal);
        settings.RegionalFormat = regionalFormat;
        _userSettingsService.Save();
        // The culture is reapplied and the whole page area refreshed only when the regional format
        // actually changed.
        if (regionalFormatChanged)
        {
            _multiLanguageService.ApplyCulture();
            _statusService.RefreshArea(Area.Html);
        }

        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("settings/saved"), 2, 5);
        if (trimmedHistory)
            _statusService.RefreshArea(Area.MainNav);
        if (documentChanged)
        {
            // After a document save, only the transactions or payments view is refreshed, and only
            // when it is the current view.
            var area = _userSettingsService.UserSettings.CurrentView;
            if (area == Area.Transactions || area == Area.Payments)
                _statusService.RefreshArea(area);
        }

        // Called once, after all messages and area refreshes are added, so one change signal
        // covers them all.
        _statusService.NotifyChanged();

        // The pressed button decides whether to close with the status model or to redraw the popup
        // from the saved values.
        return PopupSave.Closes(form.Button)
            ? Ok(_statusService.GetStatusViewModel())
            : PartialView("Index", BuildViewModel(form.PopupID, form.Tab, null, null, null, null));
    }

    [HttpPost]
    public IActionResult BrowseBackupPath(string path)
    {
        // Without an open document there is nothing to back up, so an empty result is returned.
        if (!_dataService.HasDocument)
            return Ok(new OpenResultData<string>(null));

        // A blank posted path falls back to the stored backup path before a suggestion is made.
        var current = string.IsNullOrWhiteSpace(path) ? _dataService.DocumentSettings.BackupPath : path;
        var suggestion = AccountsFileBackup.SuggestPath(_dataService.CurrentPath, current);
        var directory = Path.GetDirectoryName(suggestion);
        // Records whether this call created the folder, so that only such a folder is removed
        // again on cancel or error.
        var createdDirectory = false;
        try
        {
            createdDirectory = AccountsFileBackup.TryCreateDirectory(directory);
            var selected = _nativeDialogService.ShowSaveFile(_multiLanguageService.GetValue("documents/backupDialogTitle"),
                suggestion, AccountsFileFilters());
            // A cancelled dialog gives null or empty, and the folder made for it is removed if it
            // is still empty.
            if (string.IsNullOrEmpty(selected))
            {
                AccountsFileBackup.DeleteDirectoryIfEmpty(directory, createdDirectory);
                return Ok(new OpenResultData<string>(null));
            }
            // The chosen path is made absolute and passed through EnsureFileExtension before it is
            // returned.
            selected = FinanceStore.EnsureFileExtension(Path.GetFullPath(selected));
            return Ok(new OpenResultData<string>(selected));
        }
        catch (Exception ex)
        {
            // On an error the folder is cleaned up, the exception goes to the handler, and the
            // status model with an error message is returned instead of a path.
            AccountsFileBackup.DeleteDirectoryIfEmpty(directory, createdDirectory);
            _exceptionHandlerService.HandleException(ex, _logger);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/backupFailed"), 2, 5);
            return Ok(_statusService.GetStatusViewModel());
        }
    }

    private string NormalizeRegionalFormat(string name)
    {
        // Blank input means the automatic format, which is stored as an empty string.
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        name = name.Trim();
        // Only names found among the choices for the supported languages are kept, matched
        // ignoring case; the trimmed input keeps its own casing. For example, " de-de " returns
        // "de-de" if de-DE is a choice, and anything else becomes empty.
        return AppCulture.Choices(_multiLanguageService.SupportedLanguages.Select(language => language.Code))
            .Any(culture => string.Equals(culture.Name, name, StringComparison.OrdinalIgnoreCase)) ? name : string.Empty;
    }

    private static string RegionalFormatLabel(System.Globalization.CultureInfo culture)
    {
        // Label text: the culture's native name followed by a sample from AppCulture.Sample in
        // parentheses.
        return culture.NativeName + " (" + AppCulture.Sample(culture) + ")";
    }

    private IActionResult SaveResult(SettingsForm form, string errorKey, int? invalidIndex)
    {
        string invalidField = null;
        // The error key decides which field is highlighted and which tab opens: backup errors go
        // to the document tab, limit errors to the general tab, and currency errors to the
        // currencies tab.
        if (string.Equals(errorKey, "settings/validation/recentDocumentLimit", StringComparison.Ordinal))
        {
            invalidField = "RecentDocumentLimit";
            if (form != null)
                form.Tab = "general";
        }
        else if (!string.IsNullOrEmpty(errorKey) && errorKey.IndexOf("backup", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            invalidField = "BackupPath";
            if (form != null)
                form.Tab = "document";
        }
        else if (!string.IsNullOrEmpty(errorKey) && errorKey.IndexOf("currencyCode", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // The tab for currency errors is set by the shared check below.
            invalidField = "IsoCode";
        }
        else if (!string.IsNullOrEmpty(errorKey))
        {
            // Any other non-empty key is treated as an error in a currency name.
            invalidField = "Name";
        }
        // Both currency fields send the form to the currencies tab.
        if (invalidField is "IsoCode" or "Name" && form != null)
            form.Tab = "currencies";
        // Callers pass a non-null form here; Index has already replaced a null one.
        var model = BuildViewModel(form.PopupID, form.Tab, form, errorKey, invalidIndex, invalidField);
        // The error text shows both in the popup and as a status message.
        if (!string.IsNullOrEmpty(model.Error))
            _statusService.AddMessage(MessageType.Error, model.Error, 2, 5);
        return PartialView("Index", model);
    }

    private SettingsViewModel BuildViewModel(string popupId, string tab, SettingsForm form, string errorKey,
        int? invalidIndex, string invalidField)
    {
        var settings = _userSettingsService.UserSettings;
        var hasDocument = _dataService.HasDocument;
        var document = hasDocument ? _dataService.DocumentSettings : null;

        // Each value comes from the posted form when there is one, then from the user or document
        // settings, then from a fixed default, such as MainCategoryRequired being true when no
        // document is open.
        var model = new SettingsViewModel
        {
            PopupID = popupId,
            Tab = NormalizeTab(tab ?? form?.Tab),
            AutoSaveOnModifications = form?.AutoSaveOnModifications ?? settings.AutoSaveOnModifications,
            AutoSaveOnExit = form?.AutoSaveOnExit ?? settings.AutoSaveOnExit,
            PlayCashierSound = form?.PlayCashierSound ?? settings.PlayCashierSound,
            AutomaticallyCheckForUpdates = AppUpdateService.CanCheck()
                ? (form?.AutomaticallyCheckForUpdates ?? settings.AutomaticallyCheckForUpdates)
                : settings.AutomaticallyCheckForUpdates,
            CanCheckForUpdates = AppUpdateService.CanCheck(),
            ShowNews = NoticeService.CanCheck() ? (form?.ShowNews ?? settings.ShowNews) : settings.ShowNews,
            CanShowNews = NoticeService.CanCheck(),
            RecentDocumentLimit = form != null ? form.RecentDocumentLimit : settings.RecentDocumentLimit,
            RegionalFormat = form == null ? settings.RegionalFormat ?? string.Empty : NormalizeRegionalFormat(form.RegionalFormat),
            AutomaticRegionalFormat = RegionalFormatLabel(AppCulture.Automatic(_multiLanguageService.CurrentLanguageCode)),
            RegionalFormats = AppCulture.Choices(_multiLanguageService.SupportedLanguages.Select(language => language.Code))
                .Select(culture => new RegionalFormatOption { Name = culture.Name, Label = RegionalFormatLabel(culture) })
                .ToList(),
            RecipientRequired = form?.RecipientRequired ?? document?.RecipientRequired ?? false,
            MainCategoryRequired = form?.MainCategoryRequired ?? document?.MainCategoryRequired ?? true,
            BackupOnExit = form?.BackupOnExit ?? document?.BackupOnExit ?? true,
            BackupKeepOldVersions = form?.BackupKeepOldVersions ?? document?.BackupKeepOldVersions ?? true,
            BackupPath = form == null ? document?.BackupPath : form.BackupPath,
            ProposedBackupPath = hasDocument ? AccountsFileBackup.ProposePath(_dataService.CurrentPath) : null,
            HasDocument = hasDocument,
            InvalidIndex = invalidIndex,
            InvalidField = invalidField,
            Currencies = new List<CurrencyRowViewModel>()
        };

        // The limit message takes the bounds 1 and 20 as arguments, the same range
        // IsRecentDocumentLimitValid accepts.
        if (string.Equals(errorKey, "settings/validation/recentDocumentLimit", StringComparison.Ordinal))
            model.Error = _multiLanguageService.GetValue(errorKey, new[]
            {
                1.ToString(),
                20.ToString()
            });
        else if (!string.IsNullOrEmpty(errorKey))
            model.Error = _multiLanguageService.GetValue(errorKey);

        // Posted rows are redrawn as entered, including unsaved ones. A row with an ID of zero or
        // below is new and can always be deleted; any other row can be deleted only when its
        // currency is not in use.
        if (form?.Currencies != null)
        {
            foreach (var row in form.Currencies)
            {
                if (row == null)
                    continue;
                model.Currencies.Add(new CurrencyRowViewModel
                {
                    ID = row.ID,
                    Name = row.Name,
                    IsoCode = row.IsoCode,
                    CanDelete = row.ID <= 0 || !_dataService.IsCurrencyInUse(row.ID)
                });
            }
        }
        else if (model.HasDocument)
        {
            // Without posted rows, the currencies come from the open document.
            foreach (Currency currency in _dataService.Currencies)
            {
                model.Currencies.Add(new CurrencyRowViewModel
                {
                    ID = currency.ID,
                    Name = currency.Name,
                    IsoCode = currency.IsoCode,
                    CanDelete = !_dataService.IsCurrencyInUse(currency.ID)
                });
            }
        }
        return model;
    }

    private static List<CurrencyEdit> ToCurrencyEdits(List<CurrencyRowForm> rows)
    {
        var result = new List<CurrencyEdit>();
        // A null list yields an empty list and null rows are skipped, so the data service always
        // receives a list.
        if (rows == null)
            return result;
        foreach (var row in rows)
        {
            if (row == null)
                continue;
            result.Add(new CurrencyEdit { ID = row.ID, Name = row.Name, IsoCode = row.IsoCode });
        }
        return result;
    }

    private (string, string[])[] AccountsFileFilters()
    {
        // Filter pairs for the native dialog, each a localized label with its extensions: document
        // files first, then all files.
        return new[]
        {
            (_multiLanguageService.GetValue("documents/filterAccounts"), new[] { "lmoney" }),
            (_multiLanguageService.GetValue("documents/filterAll"), new[] { "*" })
        };
    }

    private static bool IsRecentDocumentLimitValid(int? limit)
    {
        // Lifted comparisons on a null limit are false, so null is invalid; 1 and 20 pass, 0 and
        // 21 do not.
        return limit >= 1 && limit <= 20;
    }

    private static string NormalizeTab(string tab)
    {
        // Known tab names match ignoring case; a null or unknown tab falls back to general.
        if (string.Equals(tab, "currencies", StringComparison.OrdinalIgnoreCase))
            return "currencies";
        if (string.Equals(tab, "document", StringComparison.OrdinalIgnoreCase))
            return "document";
        return "general";
    }
}
