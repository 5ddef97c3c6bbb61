/*
 * Serves the import-rules screen. It renders the rule list and single rows as partial views, and
 * it saves, moves, reorders and deletes rules through the data service. It also exports and
 * imports the whole rule set as CSV or XLSX files picked in a native dialog, and it applies the
 * rules to a set of transaction fields, returning the resulting recipient and category as JSON.
 * Most actions queue a success or error message and return the status service's view model.
 * Export, Import and the view builders stop early, or return empty data, when no document is open.
 * The last exchange file path is stored in user settings and sets the starting folder of the next
 * dialog.
 */
using System.Globalization;
using System.IO;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Export;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Controllers;

public class ImportRulesController : Controller
{
    private readonly IDataService _dataService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IStatusService _statusService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IImportRuleExchangeService _importRuleExchangeService;
    private readonly INativeDialogService _nativeDialogService;
    private readonly IExceptionHandlerService _exceptionHandlerService;
    private readonly ILogger<ImportRulesController> _logger;

    public ImportRulesController(
        IDataService dataService,
        IMultiLanguageService multiLanguageService,
        IStatusService statusService,
        IUserSettingsService userSettingsService,
        IImportRuleExchangeService importRuleExchangeService,
        INativeDialogService nativeDialogService,
        IExceptionHandlerService exceptionHandlerService,
        ILogger<ImportRulesController> logger)
    {
        _dataService = dataService;
        _multiLanguageService = multiLanguageService;
        _statusService = statusService;
        _userSettingsService = userSettingsService;
        _importRuleExchangeService = importRuleExchangeService;
        _nativeDialogService = nativeDialogService;
        _exceptionHandlerService = exceptionHandlerService;
        _logger = logger;
    }

    /// <summary>
    /// Renders the full rule list. popupId is stored on the view model for the view, and Move
    /// passes its form's PopupID back the same way.
    /// </summary>
    public IActionResult Index(string popupId)
    {
        ImportRulesViewModel vm = BuildViewModel();
        vm.PopupID = popupId;
        return PartialView(vm);
    }

    /// <summary>
    /// Returns only the status in three cases: no document is open, the format is neither "csv" nor
    /// "xlsx" (case ignored), or the save dialog is cancelled and yields a null or empty path.
    /// </summary>
    public IActionResult Export(string format)
    {
        if (!_dataService.HasDocument || !TryParseExchangeFormat(format, out ImportRuleExchangeFormat exchangeFormat))
            return Ok(_statusService.GetStatusViewModel());

        // TryParseExchangeFormat only produces Xlsx or Csv, so every non-Xlsx format gets ".csv".
        string extension = exchangeFormat == ImportRuleExchangeFormat.Xlsx ? ".xlsx" : ".csv";
        string? path = _nativeDialogService.ShowSaveFile(
            _multiLanguageService.GetValue("importRules/exportDialogTitle"),
            ExchangeDefaultPath(extension),
            ExchangeFilters(exchangeFormat));
        if (string.IsNullOrEmpty(path))
            return Ok(_statusService.GetStatusViewModel());

        // The path is made absolute first, so the value saved in settings and the name shown in
        // the message both come from the full path.
        path = PathHelper.EnsureExtension(Path.GetFullPath(path), extension);
        try
        {
            // Export returns the number of rules it wrote, and that count appears in the success
            // message.
            int count = _importRuleExchangeService.Export(exchangeFormat, path);
            // The path is stored only after Export returns without throwing, so a failed export
            // keeps the previous folder as the next default.
            _userSettingsService.UserSettings.ImportRulesExchangePath = path;
            _userSettingsService.Save();
            // A failure to open the file in the default app is only logged as a warning. The
            // export still counts as successful, and the success message is still added.
            try
            {
                PathHelper.OpenWithDefaultApp(path);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Could not open exported file {FileName}", Path.GetFileName(path));
            }

            _statusService.AddMessage(
                MessageType.Success,
                _multiLanguageService.GetValue("importRules/exported", count.ToString(CultureInfo.CurrentCulture), Path.GetFileName(path)),
                2, 5);
        }
        catch (Exception ex)
        {
            // Any exception from exporting or saving settings goes to the exception handler and is
            // shown as the generic exportFailed message.
            _exceptionHandlerService.HandleException(ex, _logger);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("importRules/exportFailed"), 2, 5);
        }

        return Ok(_statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Uses the same early returns as Export: no document, an unknown format, or a cancelled open
    /// dialog.
    /// </summary>
    public IActionResult Import(string format, string popupId)
    {
        if (!_dataService.HasDocument || !TryParseExchangeFormat(format, out ImportRuleExchangeFormat exchangeFormat))
            return Ok(_statusService.GetStatusViewModel());

        string extension = exchangeFormat == ImportRuleExchangeFormat.Xlsx ? ".xlsx" : ".csv";
        string? path = _nativeDialogService.ShowOpenFile(
            _multiLanguageService.GetValue("importRules/importDialogTitle"),
            ExchangeDefaultPath(extension),
            ExchangeFilters(exchangeFormat));
        if (string.IsNullOrEmpty(path))
            return Ok(_statusService.GetStatusViewModel());

        try
        {
            ImportRuleExchangeResult result = _importRuleExchangeService.Import(exchangeFormat, path);
            if (!result.Success)
            {
                // A failed result without an ErrorKey falls back to importRules/importFailed. A
                // positive FileRow is passed as a format argument; for example, FileRow 7 yields
                // the key's text filled with "7". A FileRow of 0 or less passes no argument.
                string key = string.IsNullOrEmpty(result.ErrorKey) ? "importRules/importFailed" : result.ErrorKey!;
                string message = result.FileRow > 0
                    ? _multiLanguageService.GetValue(key, result.FileRow.ToString(CultureInfo.CurrentCulture))
                    : _multiLanguageService.GetValue(key);
                _statusService.AddMessage(MessageType.Error, message, 2, 5);
                // A rejected file returns here, so the settings are not saved and NotifyChanged is
                // skipped.
                return Ok(_statusService.GetStatusViewModel());
            }

            _userSettingsService.UserSettings.ImportRulesExchangePath = path;
            _userSettingsService.Save();
            _statusService.AddMessage(
                MessageType.Success,
                _multiLanguageService.GetValue("importRules/imported", result.Count.ToString(CultureInfo.CurrentCulture), Path.GetFileName(path)),
                2, 5);
            // The ImportRules area is refreshed only when no popup ID was given.
            if (string.IsNullOrEmpty(popupId))
                _statusService.RefreshArea(Area.ImportRules);
        }
        catch (Exception ex)
        {
            _exceptionHandlerService.HandleException(ex, _logger);
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue("importRules/importFailed"), 2, 5);
        }

        // This line runs after a successful import and after an exception, but not after a failed
        // result.
        _statusService.NotifyChanged();
        return Ok(_statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Builds the row with lookup lists (category groups, recipients, accounts) for the editor. It
    /// returns 404 when no document is open or the ID is unknown.
    /// </summary>
    public IActionResult EditRow(int id)
    {
        ImportRuleRowViewModel? vm = GetRow(id, true);
        if (vm == null)
            return NotFound();
        return PartialView("EditRow", vm);
    }

    /// <summary>
    /// Renders the read-only row without lookup lists, and returns 404 in the same cases as
    /// EditRow.
    /// </summary>
    public IActionResult Row(int id)
    {
        ImportRuleRowViewModel? vm = GetRow(id, false);
        if (vm == null)
            return NotFound();
        return PartialView("Row", vm);
    }

    [HttpPost]
    public IActionResult Save(EditImportRuleForm form)
    {
        // A null form is replaced by an empty one, so parsing and the data call still run. Unknown
        // kind strings fall back to Purpose and Category.
        if (form == null)
            form = new EditImportRuleForm();
        var edit = new ImportRuleEdit
        {
            ID = form.ID,
            SourceKind = ParseSourceKind(form.SourceKind),
            DestinationKind = ParseDestinationKind(form.DestinationKind),
            SearchText = form.SearchText,
            SourceCategory = form.SourceCategory,
            SourceRecipient = form.SourceRecipient,
            DestinationCategory = form.DestinationCategory,
            DestinationRecipient = form.DestinationRecipient,
            DestinationAccount = form.DestinationAccount,
        };
        // A failure that carries an error key becomes a 400 with row-invalid headers. A failure
        // without a key, or a success that returns a null rule, becomes a 404.
        if (!_dataService.TrySaveImportRule(edit, out ImportRule? saved, out string? errorKey, out string? field) || saved == null)
        {
            if (!string.IsNullOrEmpty(errorKey))
                return Invalid(errorKey!, field);
            return NotFound();
        }

        // The row is rendered from saved.ID rather than form.ID, which matters when form.ID is
        // ImportRuleRowViewModel.NewId.
        return Row(saved.ID);
    }

    [HttpPost]
    public IActionResult Move(MoveImportRuleForm form)
    {
        if (form == null)
            form = new MoveImportRuleForm();
        // Any direction other than "up" (case ignored) moves the rule down, including a null
        // direction.
        bool up = string.Equals(form.Direction, "up", StringComparison.OrdinalIgnoreCase);
        if (!_dataService.TryMoveImportRule(form.ID, up))
            return NotFound();
        // On success the whole list is re-rendered, carrying the form's PopupID.
        ImportRulesViewModel vm = BuildViewModel();
        vm.PopupID = form.PopupID;
        return PartialView("Index", vm);
    }

    [HttpPost]
    public IActionResult Order(ReorderImportRulesForm form)
    {
        if (form == null)
            form = new ReorderImportRulesForm();
        // The ID list goes to the data service as is. On success the action returns 204 and
        // renders nothing.
        if (!_dataService.TryReorderImportRules(form.IDs))
            return NotFound();
        return NoContent();
    }

    [HttpPost]
    public IActionResult Delete(DeleteImportRuleForm form)
    {
        if (form == null)
            form = new DeleteImportRuleForm();
        // The message, the area refresh and NotifyChanged happen only when the delete succeeds. A
        // failed delete returns the plain status, not a 404.
        if (_dataService.TryDeleteImportRule(form.ID))
        {
            _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("importRules/deleted"), 2, 5);
            if (string.IsNullOrEmpty(form.PopupID))
                _statusService.RefreshArea(Area.ImportRules);
            _statusService.NotifyChanged();
        }
        return Ok(_statusService.GetStatusViewModel());
    }

    [HttpPost]
    public IActionResult Apply(ApplyImportRuleForm form)
    {
        if (form == null)
            form = new ApplyImportRuleForm();
        // The account ID comes from the current account in user settings, not from the form.
        var fields = new ImportRuleFields
        {
            Purpose = form.Purpose,
            RecipientName = form.RecipientName,
            CategoryName = form.CategoryName,
            SubCategoryName = form.SubCategoryName,
            AllowCategory = form.AllowCategory,
            AllowTransfer = form.AllowTransfer,
            AccountID = _userSettingsService.UserSettings.CurrentAccountID,
        };
        // ApplyImportRules updates the fields object in place, and the results below are read back
        // from that same object.
        _dataService.ApplyImportRules(fields);
        // A CategoryKind of "transfer" replaces the category with the localized transfer label.
        // The sub-category is returned unchanged either way.
        bool transfer = fields.CategoryKind == "transfer";
        string categoryValue = transfer ? _multiLanguageService.GetValue("transactions/transfer") : fields.CategoryName;
        return Ok(new { recipient = fields.RecipientName, category = categoryValue, subCategory = fields.SubCategoryName });
    }

    /// <summary>
    /// Matching ignores case. For null or any other value it returns false and sets Csv only as the
    /// out default.
    /// </summary>
    private static bool TryParseExchangeFormat(string? format, out ImportRuleExchangeFormat exchangeFormat)
    {
        if (string.Equals(format, "xlsx", StringComparison.OrdinalIgnoreCase))
        {
            exchangeFormat = ImportRuleExchangeFormat.Xlsx;
            return true;
        }
        if (string.Equals(format, "csv", StringComparison.OrdinalIgnoreCase))
        {
            exchangeFormat = ImportRuleExchangeFormat.Csv;
            return true;
        }
        exchangeFormat = ImportRuleExchangeFormat.Csv;
        return false;
    }

    /// <summary>
    /// The last exchange file's folder is used while it still exists; otherwise the user folder is
    /// used. The file name is always "ImportRules" plus the extension. For example, a last path of
    /// D:\Exports\rules.csv, with that folder present and ".xlsx" requested, gives
    /// D:\Exports\ImportRules.xlsx.
    /// </summary>
    private string ExchangeDefaultPath(string extension)
    {
        string folder = UserSettingsService.GetUserFolder();
        string settingPath = _userSettingsService.UserSettings.ImportRulesExchangePath;
        if (!string.IsNullOrWhiteSpace(settingPath))
        {
            string? folderPath = Path.GetDirectoryName(settingPath);
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
                folder = folderPath;
        }
        return Path.Combine(folder, "ImportRules" + extension);
    }

    /// <summary>
    /// Returns two dialog filters, the format's own filter first and then an all-files filter with
    /// "*". Each filter pairs a localized name with extensions written without a dot.
    /// </summary>
    private (string, string[])[] ExchangeFilters(ImportRuleExchangeFormat format)
    {
        string name = format == ImportRuleExchangeFormat.Xlsx
            ? _multiLanguageService.GetValue("transactions/filterXlsx")
            : _multiLanguageService.GetValue("transactions/filterCsv");
        string extension = format == ImportRuleExchangeFormat.Xlsx ? "xlsx" : "csv";
        return new[] { (name, new[] { extension }), (_multiLanguageService.GetValue("documents/filterAll"), new[] { "*" }) };
    }

    /// <summary>
    /// Rows come in the order GetImportRules returns them. When no document is open the list is
    /// empty and HasDocument is false.
    /// </summary>
    private ImportRulesViewModel BuildViewModel()
    {
        var rows = new List<ImportRuleRowViewModel>();
        if (_dataService.HasDocument)
        {
            foreach (ImportRule rule in _dataService.GetImportRules())
                rows.Add(ToRow(rule));
        }
        return new ImportRulesViewModel { HasDocument = _dataService.HasDocument, Rows = rows };
    }

    /// <summary>
    /// Returns null when no document is open or when GetImportRule finds no rule. For NewId it
    /// builds a blank row whose kinds are the view model's defaults, labelled the same way as
    /// stored rules.
    /// </summary>
    private ImportRuleRowViewModel? GetRow(int id, bool includeLookup)
    {
        if (!_dataService.HasDocument)
            return null;
        ImportRuleRowViewModel vm;
        if (id == ImportRuleRowViewModel.NewId)
        {
            vm = new ImportRuleRowViewModel
            {
                ID = ImportRuleRowViewModel.NewId,
            };
            vm.SourceKindLabel = SourceKindLabel(vm.SourceKind);
            vm.DestinationKindLabel = DestinationKindLabel(vm.DestinationKind);
        }
        else
        {
            ImportRule? rule = _dataService.GetImportRule(id);
            if (rule == null)
                return null;
            vm = ToRow(rule);
        }
        if (includeLookup)
            FillChoices(vm);
        return vm;
    }

    /// <summary>
    /// Category names are looked up only when their IDs are set. Payee and account names are looked
    /// up directly from the rule's IDs.
    /// </summary>
    private ImportRuleRowViewModel ToRow(ImportRule rule)
    {
        var vm = new ImportRuleRowViewModel
        {
            ID = rule.ID,
            SourceKind = rule.SourceKind,
            DestinationKind = rule.DestinationKind,
            SourceKindLabel = SourceKindLabel(rule.SourceKind),
            DestinationKindLabel = DestinationKindLabel(rule.DestinationKind),
            SearchText = rule.SearchText,
            SourceCategoryName = rule.SourceCategoryID == null ? null : _dataService.GetCategoryName(rule.SourceCategoryID.Value, true),
            SourceRecipientName = _dataService.GetPayeeName(rule.SourcePayeeID),
            DestinationCategoryName = rule.DestinationCategoryID == null ? null : _dataService.GetCategoryName(rule.DestinationCategoryID.Value, true),
            DestinationRecipientName = _dataService.GetPayeeName(rule.DestinationPayeeID),
            DestinationAccountName = _dataService.GetAccountName(rule.DestinationAccountID),
            SourcePayeeID = rule.SourcePayeeID,
            DestinationPayeeID = rule.DestinationPayeeID,
            DestinationAccountID = rule.DestinationAccountID,
        };
        // SourceValue is the value shown for the source kind: the search text for Purpose and
        // StatementName, and the resolved name for Category and Recipient. Any other kind leaves
        // it unset.
        if (rule.SourceKind == ImportRuleSourceKind.Purpose || rule.SourceKind == ImportRuleSourceKind.StatementName)
            vm.SourceValue = rule.SearchText;
        else if (rule.SourceKind == ImportRuleSourceKind.Category)
            vm.SourceValue = vm.SourceCategoryName;
        else if (rule.SourceKind == ImportRuleSourceKind.Recipient)
            vm.SourceValue = vm.SourceRecipientName;
        // DestinationValue is the recipient name for Recipient and the account name for Transfer.
        // Every other kind shows the category name.
        if (rule.DestinationKind == ImportRuleDestinationKind.Recipient)
            vm.DestinationValue = vm.DestinationRecipientName;
        else if (rule.DestinationKind == ImportRuleDestinationKind.Transfer)
            vm.DestinationValue = vm.DestinationAccountName;
        else
            vm.DestinationValue = vm.DestinationCategoryName;
        return vm;
    }

    /// <summary>
    /// Header rows start a revenue or expenditure group. Category rows before the first header are
    /// skipped, and categories with empty names are dropped.
    /// </summary>
    private void FillChoices(ImportRuleRowViewModel row)
    {
        var groups = new List<LookupGroupViewModel>();
        LookupGroupViewModel? current = null;
        foreach (CategoryListRow categoryRow in _dataService.GetCategoryListRows())
        {
            if (categoryRow.IsHeader)
            {
                current = new LookupGroupViewModel
                {
                    Caption = _multiLanguageService.GetValue(categoryRow.IsRevenue ? "transactions/categories/revenues" : "transactions/categories/expenditures"),
                    Options = new List<LookupOptionViewModel>(),
                };
                groups.Add(current);
            }
            else if (current != null)
            {
                string name = _dataService.GetCategoryName(categoryRow.ID, true);
                if (!string.IsNullOrEmpty(name))
                    ((List<LookupOptionViewModel>)current.Options).Add(new LookupOptionViewModel { Text = name });
            }
        }
        row.CategoryGroups = groups;

        var recipients = new List<string>();
        foreach (Payee payee in _dataService.GetPayees())
        {
            // Hidden payees are left out unless this row refers to them as source or destination,
            // so an existing choice stays selectable.
            if (payee.IsHidden && payee.ID != row.SourcePayeeID && payee.ID != row.DestinationPayeeID)
                continue;
            string name = _dataService.GetPayeeName(payee.ID);
            if (!string.IsNullOrEmpty(name))
                recipients.Add(name);
        }
        // Recipient names are sorted with current-culture, case-insensitive ordering; account
        // names are sorted the same way below.
        recipients.Sort(StringComparer.CurrentCultureIgnoreCase);
        row.RecipientNames = recipients;

        var accounts = new List<string>();
        foreach (Account account in _dataService.Accounts)
        {
            // Closed accounts are left out unless the row's destination account is that account.
            if (account.IsClosed && account.ID != row.DestinationAccountID)
                continue;
            string name = _dataService.GetAccountName(account.ID);
            if (!string.IsNullOrEmpty(name))
                accounts.Add(name);
        }
        accounts.Sort(StringComparer.CurrentCultureIgnoreCase);
        row.AccountNames = accounts;
    }

    /// <summary>
    /// Purpose is the fallback label for every kind not tested above.
    /// </summary>
    private string SourceKindLabel(ImportRuleSourceKind kind)
    {
        if (kind == ImportRuleSourceKind.Category)
            return _multiLanguageService.GetValue("fields/category");
        if (kind == ImportRuleSourceKind.Recipient)
            return _multiLanguageService.GetValue("fields/recipient");
        if (kind == ImportRuleSourceKind.StatementName)
            return _multiLanguageService.GetValue("transactions/import/statementName");
        return _multiLanguageService.GetValue("fields/purpose");
    }

    private string DestinationKindLabel(ImportRuleDestinationKind kind)
    {
        if (kind == ImportRuleDestinationKind.Recipient)
            return _multiLanguageService.GetValue("fields/recipient");
        if (kind == ImportRuleDestinationKind.Transfer)
            return _multiLanguageService.GetValue("transactions/transfer");
        return _multiLanguageService.GetValue("fields/category");
    }

    /// <summary>
    /// Matching ignores case. Null or unknown text becomes Purpose, so parsing never fails.
    /// </summary>
    private static ImportRuleSourceKind ParseSourceKind(string? value)
    {
        if (string.Equals(value, "Category", StringComparison.OrdinalIgnoreCase))
            return ImportRuleSourceKind.Category;
        if (string.Equals(value, "Recipient", StringComparison.OrdinalIgnoreCase))
            return ImportRuleSourceKind.Recipient;
        if (string.Equals(value, "StatementName", StringComparison.OrdinalIgnoreCase))
            return ImportRuleSourceKind.StatementName;
        return ImportRuleSourceKind.Purpose;
    }

    /// <summary>
    /// Matching ignores case. Null or unknown text becomes Category.
    /// </summary>
    private static ImportRuleDestinationKind ParseDestinationKind(string? value)
    {
        if (string.Equals(value, "Recipient", StringComparison.OrdinalIgnoreCase))
            return ImportRuleDestinationKind.Recipient;
        if (string.Equals(value, "Transfer", StringComparison.OrdinalIgnoreCase))
            return ImportRuleDestinationKind.Transfer;
        return ImportRuleDestinationKind.Category;
    }

    /// <summary>
    /// Adds the localized error message and sets X-Row-Invalid to "1". When a field name is given
    /// it is sent in X-Row-Invalid-Field. The response is a 400 carrying the status view model.
    /// </summary>
    private IActionResult Invalid(string errorKey, string? field)
    {
        _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
        Response.Headers["X-Row-Invalid"] = "1";
        if (!string.IsNullOrEmpty(field))
            Response.Headers["X-Row-Invalid-Field"] = field!;
        return BadRequest(_statusService.GetStatusViewModel());
    }
}
