/*
 * Handles the document commands (open, open recent, new, import, close, save and password changes)
 * and answers each with the status view model, which sometimes carries a popup URL. Commands that
 * leave the current document first pass ConfirmLeaveCurrentDocument and return the unchanged
 * status if it refuses. New and Import only gather paths through native dialogs and hand them to
 * the password popup through PasswordPopupUrl; the POST Password action later performs Create,
 * Import, Unlock or Protect through the data service. TryOpen either opens a file directly, sends
 * it to the Unlock popup, or defers to another instance that holds it. Each successful document
 * change ends in DocumentChanged, which re-renders the window title, the main navigation and the
 * current content area.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

/// <summary>
/// The controller keeps no state of its own between requests; the current document, its path and
/// its encryption are always read back from the data service.
/// </summary>
public class DocumentsController : Controller
{
    private readonly ILogger<DocumentsController> _logger;
    private readonly IExceptionHandlerService _exceptionHandlerService;
    private readonly IDataService _dataService;
    private readonly INativeDialogService _nativeDialogService;
    private readonly IStatusService _statusService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IAppWindow _appWindow;

    public DocumentsController(ILogger<DocumentsController> logger,
        IExceptionHandlerService exceptionHandlerService,
        IDataService dataService,
        INativeDialogService nativeDialogService,
        IStatusService statusService,
        IMultiLanguageService multiLanguageService,
        IUserSettingsService userSettingsService,
        IAppWindow appWindow)
    {
        _logger = logger;
        _exceptionHandlerService = exceptionHandlerService;
        _dataService = dataService;
        _nativeDialogService = nativeDialogService;
        _statusService = statusService;
        _multiLanguageService = multiLanguageService;
        _userSettingsService = userSettingsService;
        _appWindow = appWindow;
    }

    /// <summary>
    /// Only wraps the popup id in a view model; no document state is read or changed.
    /// </summary>
    public IActionResult Welcome(string popupId)
    {
        return PartialView(new DialogViewModel { PopupID = popupId });
    }

    public IActionResult Open()
    {
        // The leave check runs before any dialog, so refusing to leave never shows a file picker;
        // the unchanged status is returned so the client still gets the usual response shape.
        if (!ConfirmLeaveCurrentDocument())
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The dialog starts at the most recent document if there is one, otherwise in the user
        // folder; a null or empty result means the user cancelled.
        string path = _nativeDialogService.ShowOpenFile(_multiLanguageService.GetValue("documents/openDialogTitle"), GetOpenDefaultPath(), GetAccountsFilters());
        if (string.IsNullOrEmpty(path))
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        return TryOpen(path, "documents/opened");
    }

    /// <summary>
    /// The path comes from the client rather than from a dialog, so TryOpen's existence check is
    /// what catches a recent entry whose file has gone.
    /// </summary>
    public IActionResult OpenRecent(string path)
    {
        if (!ConfirmLeaveCurrentDocument())
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        return TryOpen(path, "documents/opened");
    }

    public IActionResult New()
    {
        if (!ConfirmLeaveCurrentDocument())
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // A save dialog is used because the file to be created does not exist yet.
        string path = _nativeDialogService.ShowSaveFile(_multiLanguageService.GetValue("documents/saveDialogTitle"), GetNewDefaultPath(), GetAccountsFilters());
        if (string.IsNullOrEmpty(path))
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The path is made absolute before the extension step, so the popup URL carries a path
        // that does not depend on the working directory.
        path = FinanceStore.EnsureFileExtension(Path.GetFullPath(path));
        // Nothing is created here; the client opens the returned popup URL and the POST Password
        // action in Create mode makes the file.
        return StatusWithPopup(PasswordPopupUrl(DocumentPasswordMode.Create, path));
    }

    public IActionResult Import()
    {
        if (!ConfirmLeaveCurrentDocument())
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The source picker uses the Money97 filters and starts at the stored import path setting
        // when one is set.
        string sourcePath = _nativeDialogService.ShowOpenFile(_multiLanguageService.GetValue("documents/importSourceDialogTitle"), GetImportSourceDefaultPath(), GetMoney97Filters());
        if (string.IsNullOrEmpty(sourcePath))
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The destination is proposed from the source name, e.g. a source "Family.mny" suggests
        // "Family.lmoney" in the user folder.
        string path = _nativeDialogService.ShowSaveFile(_multiLanguageService.GetValue("documents/importDestinationDialogTitle"), GetImportDestinationDefaultPath(sourcePath), GetAccountsFilters());
        if (string.IsNullOrEmpty(path))
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        path = FinanceStore.EnsureFileExtension(Path.GetFullPath(path));
        // Both paths travel in the popup URL; the import itself runs when the password popup is
        // submitted.
        return StatusWithPopup(PasswordPopupUrl(DocumentPasswordMode.Import, path, sourcePath));
    }

    public IActionResult Close()
    {
        // With no document open there is nothing to close, so no confirmation is asked.
        if (!_dataService.HasDocument)
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        if (!ConfirmLeaveCurrentDocument())
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The name is captured before Close, which clears CurrentPath.
        string fileName = Path.GetFileName(_dataService.CurrentPath);
        _dataService.Close();
        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/closed", fileName));
        // The title and views are re-rendered for the state after closing.
        return DocumentChanged();
    }

    /// <summary>
    /// A failed save is logged and reported as an error message; either way only the status is
    /// returned, since the open document stays the same and no area needs re-rendering.
    /// </summary>
    public IActionResult Save()
    {
        if (!_dataService.HasDocument)
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        try
        {
            _dataService.Save();
            _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/saved", Path.GetFileName(_dataService.CurrentPath)));
        }
        catch (Exception ex)
        {
            _exceptionHandlerService.HandleException(ex, _logger);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/saveFailed"));
        }
        return Ok(_statusService.GetStatusViewModel());
    }

    [HttpGet]
    public IActionResult Password(string popupId, DocumentPasswordMode mode, string path, string sourcePath)
    {
        // In Protect mode the path from the query is ignored and replaced with the current
        // document's path; without an open document the popup shows an error instead.
        if (mode == DocumentPasswordMode.Protect)
        {
            if (!_dataService.HasDocument)
            {
                return PartialView(CreatePasswordViewModel(popupId, mode, null, null, _multiLanguageService.GetValue("documents/password/noDocument")));
            }

            path = _dataService.CurrentPath;
        }

        // A missing path still renders the popup, with the missing-file error, so the user sees
        // why nothing can happen.
        if (string.IsNullOrWhiteSpace(path))
        {
            return PartialView(CreatePasswordViewModel(popupId, mode, path, sourcePath, _multiLanguageService.GetValue("documents/missingFile")));
        }

        return PartialView(CreatePasswordViewModel(popupId, mode, path, sourcePath, null));
    }

    [HttpPost]
    public IActionResult Password(DocumentPasswordForm form)
    {
        // A null form is replaced so the property reads below don't throw; validation then reports
        // the missing path.
        form ??= new DocumentPasswordForm();

        // The button name is normalised, e.g. " Skip " becomes "skip"; a null button becomes empty
        // and counts as the normal submit.
        string button = (form.Button ?? string.Empty).Trim().ToLowerInvariant();
        string? validationError = ValidatePasswordForm(form, button);
        if (validationError != null)
        {
            // A validation error re-renders the popup with the submitted fields and the message,
            // and no data service call is made.
            return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, validationError));
        }

        try
        {
            // Successful branches end in DocumentChanged; most failures return the popup view so
            // it stays open with an error.
            switch (form.Mode)
            {
                case DocumentPasswordMode.Create:
                    // A new file can be created unencrypted with the "skip" button.
                    if (button == "skip")
                    {
                        _dataService.CreateNew(form.Path);
                    }
                    else
                    {
                        _dataService.CreateNew(form.Path, form.Password);
                    }
                    _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/created", Path.GetFileName(form.Path)));
                    return DocumentChanged();

                case DocumentPasswordMode.Import:
                    // An imported file can also be saved unencrypted with the "skip" button.
                    if (button == "skip")
                    {
                        _dataService.ImportFromMoney97(form.SourcePath, form.Path);
                    }
                    else
                    {
                        _dataService.ImportFromMoney97(form.SourcePath, form.Path, form.Password);
                    }
                    _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/imported", Path.GetFileName(form.Path)));
                    return DocumentChanged();

                case DocumentPasswordMode.Unlock:
                    // A false result is reported as a missing file and, unlike the other failures
                    // here, answered with the status rather than the popup view.
                    if (!_dataService.Open(form.Path, form.Password))
                    {
                        _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/missingFile"));
                        _statusService.RefreshArea(Area.MainNav);
                        return Ok(_statusService.GetStatusViewModel());
                    }

                    _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/opened", Path.GetFileName(form.Path)));
                    return DocumentChanged();

                case DocumentPasswordMode.Protect:
                    // The document may have been closed after the popup was shown, so the GET
                    // check is repeated here.
                    if (!_dataService.HasDocument)
                    {
                        return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, _multiLanguageService.GetValue("documents/password/noDocument")));
                    }

                    if (button == "remove")
                    {
                        // A null password removes encryption; validation lets "remove" through
                        // without any password.
                        _dataService.SetPassword(null);
                        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/password/removed"));
                    }
                    else
                    {
                        _dataService.SetPassword(form.Password);
                        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("documents/password/saved"));
                    }
                    return DocumentChanged();

                default:
                    // Reached for a mode value outside the four handled ones, e.g. an unnamed
                    // number bound from the form.
                    return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, _multiLanguageService.GetValue("documents/openFailed")));
            }
        }
        catch (DocumentOpenElsewhereException ex)
        {
            // The other instance is asked to come forward while this popup stays open with the
            // explanation.
            DocumentInstance.TryActivate(ex.Path, null);
            return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, _multiLanguageService.GetValue("documents/openElsewhere", Path.GetFileName(ex.Path))));
        }
        catch (AccountsFilePasswordException ex)
        {
            // IsRequired separates a missing password from a wrong one so the message fits.
            string errorKey = ex.IsRequired ? "documents/password/required" : "documents/password/wrong";
            return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, _multiLanguageService.GetValue(errorKey)));
        }
        catch (Exception ex)
        {
            _exceptionHandlerService.HandleException(ex, _logger);
            // The message follows the mode: Import gives importFailed, Create createFailed,
            // Protect password/saveFailed, and Unlock or anything else openFailed.
            string errorKey = form.Mode == DocumentPasswordMode.Import ? "documents/importFailed" : form.Mode == DocumentPasswordMode.Create ? "documents/createFailed" : form.Mode == DocumentPasswordMode.Protect ? "documents/password/saveFailed" : "documents/openFailed";
            return PartialView(CreatePasswordViewModel(form.PopupID, form.Mode, form.Path, form.SourcePath, _multiLanguageService.GetValue(errorKey)));
        }
    }

    /// <summary>
    /// Returns a localised message for the first failed rule or null when the form may be acted on;
    /// checks run in order: remove, skip, path, source path, password present, confirmation.
    /// </summary>
    private string? ValidatePasswordForm(DocumentPasswordForm form, string button)
    {
        // Removing protection needs neither a path nor a password.
        if (form.Mode == DocumentPasswordMode.Protect && button == "remove")
        {
            return null;
        }

        if (form.Mode == DocumentPasswordMode.Create || form.Mode == DocumentPasswordMode.Import)
        {
            // Continuing without a password is allowed with the "skip" button.
            if (button == "skip")
            {
                if (string.IsNullOrWhiteSpace(form.Path))
                {
                    return _multiLanguageService.GetValue("documents/missingFile");
                }

                if (form.Mode == DocumentPasswordMode.Import && string.IsNullOrWhiteSpace(form.SourcePath))
                {
                    return _multiLanguageService.GetValue("documents/importFailed");
                }

                return null;
            }
        }

        if (string.IsNullOrWhiteSpace(form.Path))
        {
            return _multiLanguageService.GetValue("documents/missingFile");
        }

        if (form.Mode == DocumentPasswordMode.Import && string.IsNullOrWhiteSpace(form.SourcePath))
        {
            return _multiLanguageService.GetValue("documents/importFailed");
        }

        // A null result means no usable password; Create and Import ask to enter one or skip, the
        // other modes say one is required.
        if (FinanceStore.NormalizePassword(form.Password) == null)
        {
            return form.Mode == DocumentPasswordMode.Create || form.Mode == DocumentPasswordMode.Import
                ? _multiLanguageService.GetValue("documents/password/enterOrSkip")
                : _multiLanguageService.GetValue("documents/password/required");
        }

        // Unlock needs no confirmation; elsewhere the raw entries must match exactly under ordinal
        // comparison, so "Abc" and "abc" count as a mismatch.
        if (form.Mode != DocumentPasswordMode.Unlock && !string.Equals(form.Password, form.ConfirmPassword, StringComparison.Ordinal))
        {
            return _multiLanguageService.GetValue("documents/password/mismatch");
        }

        return null;
    }

    private DocumentPasswordViewModel CreatePasswordViewModel(string popupId, DocumentPasswordMode mode, string? path, string? sourcePath, string? error)
    {
        // IsProtected is true for Protect only when the open document is encrypted, and for Unlock
        // whenever a path is given; all other modes leave it false.
        bool isProtected = mode == DocumentPasswordMode.Protect && _dataService.HasDocument && _dataService.CurrentDocumentIsEncrypted;
        if (mode == DocumentPasswordMode.Unlock && !string.IsNullOrWhiteSpace(path))
        {
            isProtected = true;
        }

        return new DocumentPasswordViewModel
        {
            PopupID = popupId,
            Mode = mode,
            Path = path,
            SourcePath = sourcePath,
            FileName = string.IsNullOrWhiteSpace(path) ? null : Path.GetFileName(path),
            IsProtected = isProtected,
            Error = error
        };
    }

    /// <summary>
    /// Checks run in order: the file exists, no other instance holds it, whether it is encrypted,
    /// then the actual open; successKey picks the message shown on success.
    /// </summary>
    private IActionResult TryOpen(string path, string successKey)
    {
        try
        {
            // A blank path or a file that no longer exists is reported as missing and the main
            // navigation is re-rendered.
            if (string.IsNullOrWhiteSpace(path) || !System.IO.File.Exists(path))
            {
                _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/missingFile"));
                _statusService.RefreshArea(Area.MainNav);
                return Ok(_statusService.GetStatusViewModel());
            }

            // The file is already open in another instance - offer to switch to it.
            if (_dataService.IsOpenElsewhere(path))
            {
                return OpenElsewhere(path);
            }

            // Encrypted files are not opened here; the client is sent to the Unlock popup, which
            // opens the file with the password.
            if (_dataService.IsEncrypted(path))
            {
                return StatusWithPopup(PasswordPopupUrl(DocumentPasswordMode.Unlock, path));
            }

            // A false result from Open is treated like a missing file.
            if (!_dataService.Open(path))
            {
                _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/missingFile"));
                _statusService.RefreshArea(Area.MainNav);
                return Ok(_statusService.GetStatusViewModel());
            }

            _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue(successKey, Path.GetFileName(path)));
            return DocumentChanged();
        }
        catch (DocumentOpenElsewhereException ex)
        {
            // Covers the case where the open itself reports the file as held by another instance.
            return OpenElsewhere(ex.Path);
        }
        catch (AccountsFilePasswordException ex)
        {
            // A required password leads to the Unlock popup; any other password failure is
            // reported as a wrong password.
            if (ex.IsRequired)
            {
                return StatusWithPopup(PasswordPopupUrl(DocumentPasswordMode.Unlock, path));
            }

            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/password/wrong"));
            return Ok(_statusService.GetStatusViewModel());
        }
        catch (Exception ex)
        {
            _exceptionHandlerService.HandleException(ex, _logger);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("documents/openFailed"));
            return Ok(_statusService.GetStatusViewModel());
        }
    }

    // The file is already open in another instance - activate that window and don't open it
    // here.
    private IActionResult OpenElsewhere(string path)
    {
        DocumentInstance.TryActivate(path, null);
        // A warning, not an error: the current document here stays as it was.
        _statusService.AddMessage(MessageType.Warning, _multiLanguageService.GetValue("documents/openElsewhere", Path.GetFileName(path)));
        return Ok(_statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Runs after every successful document change; it re-renders the window title, the main
    /// navigation and the content area of the current view.
    /// </summary>
    private IActionResult DocumentChanged()
    {
        _appWindow.ApplyDocumentTitle();
        _statusService.RefreshArea(Area.MainNav);
        _statusService.RefreshArea(ContentArea(_userSettingsService.UserSettings.CurrentView));
        return Ok(_statusService.GetStatusViewModel());
    }

    // Maps the current view to the content area that gets re-rendered when another document is opened.
    private static Area ContentArea(Area view)
    {
        // Views with their own content area map to themselves, e.g. Recipients gives Recipients;
        // any other view falls back to Transactions.
        return view switch
        {
            Area.Payments => Area.Payments,
            Area.Recipients => Area.Recipients,
            Area.Categories => Area.Categories,
            Area.ImportRules => Area.ImportRules,
            _ => Area.Transactions
        };
    }

    // Guards leaving the document (switching to another one, closing, starting an import, creating a new one):
    // honours unsaved changes and, if so configured, a pending "back up on close". False = stay on the document.
    private bool ConfirmLeaveCurrentDocument()
    {
        // forExit is false because the app keeps running; a false result here keeps the current
        // document.
        if (!UnsavedChanges.ConfirmLeave(_dataService, _nativeDialogService, _multiLanguageService, _exceptionHandlerService, _logger, forExit: false))
        {
            return false;
        }

        // The backup offer comes only after unsaved changes are settled, and its false result also
        // cancels leaving.
        return _appWindow.OfferAccountsFileBackup();
    }

    private IActionResult StatusWithPopup(string popupUrl)
    {
        // The client reads PopupUrl from the status and opens that popup.
        StatusViewModel viewModel = _statusService.GetStatusViewModel();
        viewModel.PopupUrl = popupUrl;
        return Ok(viewModel);
    }

    /// <summary>
    /// Parameters are escaped and blank ones left out, e.g. Unlock with "C:\a b.lmoney" gives
    /// "/documents/password?mode=Unlock&amp;path=C%3A%5Ca%20b.lmoney".
    /// </summary>
    private static string PasswordPopupUrl(DocumentPasswordMode mode, string path, string? sourcePath = null)
    {
        string result = "/documents/password?mode=" + Uri.EscapeDataString(mode.ToString());
        if (!string.IsNullOrWhiteSpace(path))
        {
            result += "&path=" + Uri.EscapeDataString(path);
        }
        if (!string.IsNullOrWhiteSpace(sourcePath))
        {
            result += "&sourcePath=" + Uri.EscapeDataString(sourcePath);
        }
        return result;
    }

    private string GetOpenDefaultPath()
    {
        // The first recent path is the dialog's starting point.
        if (_dataService.RecentDocumentPaths.Count > 0)
        {
            return _dataService.RecentDocumentPaths[0]; 
        }
        return UserSettingsService.GetUserFolder();
    }

    private string GetNewDefaultPath()
    {
        return Path.Combine(UserSettingsService.GetUserFolder(), "Accounts.lmoney");
    }

    private string GetImportSourceDefaultPath()
    {
        string? importPath = _userSettingsService.UserSettings.Money97ImportPath;
        if (!string.IsNullOrWhiteSpace(importPath))
        {
            return importPath;
        }
        return UserSettingsService.GetUserFolder();
    }

    private string GetImportDestinationDefaultPath(string sourcePath)
    {
        string baseName = Path.GetFileNameWithoutExtension(sourcePath);
        if (string.IsNullOrWhiteSpace(baseName))
        {
            // Used when the source has no base name, e.g. ".mny" gives an empty name, so the
            // proposal falls back to "Accounts.lmoney".
            baseName = Path.GetFileNameWithoutExtension("Accounts.lmoney");
        }
        return Path.Combine(UserSettingsService.GetUserFolder(), baseName + ".lmoney");
    }

    /// <summary>
    /// Each filter pairs a localised name with extensions given without a dot; "*" matches all
    /// files.
    /// </summary>
    private (string Name, string[] Extensions)[] GetAccountsFilters()
    {
        return
        [
            (_multiLanguageService.GetValue("documents/filterAccounts"), ["lmoney"]),
            (_multiLanguageService.GetValue("documents/filterAll"), ["*"])
        ];
    }

    private (string Name, string[] Extensions)[] GetMoney97Filters()
    {
        return
        [
            (_multiLanguageService.GetValue("documents/filterMoney97"), ["mny"]),
            (_multiLanguageService.GetValue("documents/filterAll"), ["*"])
        ];
    }
}
