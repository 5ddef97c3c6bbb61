/*
 * Serves the transaction register of the current account: windows of rows with a date sort and
 * per-column filters, inline editing, splits, move, combine and delete, export through a native
 * save dialog, and a two-step bank statement import. The current account is the saved
 * CurrentAccountID, or the first account when that ID is not found, and several actions write
 * settings back. Import stores a preview in the import service and returns a status model whose
 * PopupUrl opens ImportPreview; GET renders that preview, and POST cancels it, reapplies rules or
 * commits it. EditRow and InsertRow must claim the single register edit through
 * TryBeginRegisterEdit, and Row releases it. Outcomes reach the client as status service messages,
 * custom response headers and status codes.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Export;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;
using System.Globalization;
using System.IO;

namespace LorsaLio.LocalMoney.Controllers
{
    /// <summary>
    /// Every action answers with a partial view, a status view model through Ok or BadRequest, a
    /// JSON body, or a bare status code such as 204, 404 or 409; none redirect.
    /// </summary>
    public class TransactionsController : Controller
    {
        private readonly IDataService _dataService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMultiLanguageService _multiLanguageService;
        private readonly IStatusService _statusService;
        private readonly ITransactionExportService _transactionExportService;
        private readonly IRegisterFilterService _registerFilterService;
        private readonly IBankStatementImportService _bankStatementImportService;
        private readonly INativeDialogService _nativeDialogService;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILogger<TransactionsController> _logger;
        /// <summary>
        /// Page size for register windows. InfinityLoad clamps requests to it, and
        /// BuildRegisterViewModel always reports it as Take so the client asks for 500 rows per
        /// further page.
        /// </summary>
        private const int _take = 500;
        /// <summary>
        /// Upper bound for a restored or widened window: a restore request with take 25000 is cut
        /// to 10000 rows.
        /// </summary>
        private const int _maxRestoreTake = 10000;

        /// <summary>
        /// All ten collaborators are stored as given. The controller keeps no other instance state,
        /// so anything that must last between requests lives in user settings, the data service or
        /// the import service.
        /// </summary>
        public TransactionsController(
            IDataService dataService,
            IUserSettingsService userSettingsService,
            IMultiLanguageService multiLanguageService,
            IStatusService statusService,
            ITransactionExportService transactionExportService,
            IRegisterFilterService registerFilterService,
            IBankStatementImportService bankStatementImportService,
            INativeDialogService nativeDialogService,
            IExceptionHandlerService exceptionHandlerService,
            ILogger<TransactionsController> logger)
        {
            _dataService = dataService;
            _userSettingsService = userSettingsService;
            _multiLanguageService = multiLanguageService;
            _statusService = statusService;
            _transactionExportService = transactionExportService;
            _registerFilterService = registerFilterService;
            _bankStatementImportService = bankStatementImportService;
            _nativeDialogService = nativeDialogService;
            _exceptionHandlerService = exceptionHandlerService;
            _logger = logger;
        }

        /// <summary>
        /// Releases any register edit and then renders the whole register. skip and take restore an
        /// earlier scroll window, and focusID widens the window until that row is loaded.
        /// </summary>
        public IActionResult Index(int? accountID = null, int? skip = null, int? take = null, int? focusID = null)
        {
            _dataService.ClearRegisterEdit();
            return PartialView("Index", BuildRegisterViewModel(accountID, skip, take, focusID));
        }

        /// <summary>
        /// Called with no arguments by Sort and Filter after they change settings, so it renders
        /// the current account with the default window for the current sort.
        /// </summary>
        public IActionResult Table(int? accountID = null, int? skip = null, int? take = null)
        {
            _dataService.ClearRegisterEdit();
            return PartialView("Table", BuildRegisterViewModel(accountID, skip, take));
        }

        /// <summary>
        /// The selected account falls back to the first account when the saved ID is not found, and
        /// balances are taken as of today.
        /// </summary>
        public IActionResult AccountSelectors()
        {
            var accounts = _dataService.Accounts;
            var currentId = _userSettingsService.UserSettings.CurrentAccountID;
            var model = new TransactionsViewModel
            {
                Account = accounts.FirstOrDefault(item => item.ID == currentId) ?? accounts.FirstOrDefault(),
                Accounts = accounts,
                AccountCurrencyCodes = AccountCurrencyCodes(accounts),
                AccountBalances = _dataService.GetBalancesAsOf(DateTime.Today),
                HasDocument = _dataService.HasDocument
            };

            return PartialView(model);
        }

        /// <summary>
        /// Every path returns the status model, so failures appear as messages. Only a non-empty
        /// preview adds a PopupUrl for the client to open.
        /// </summary>
        public IActionResult Import()
        {
            var account = GetCurrentAccount();

            // Without an open document or any account there is nothing to import into, so the
            // status model is returned unchanged.
            if (account == null)
                return Ok(_statusService.GetStatusViewModel());

            var path = _nativeDialogService.ShowOpenFile(
                _multiLanguageService.GetValue("transactions/importDialogTitle"),
                GetImportDefaultPath(),
                GetImportFilters());

            // A null or empty path means the dialog was cancelled; no settings or data change.
            if (string.IsNullOrEmpty(path))
                return Ok(_statusService.GetStatusViewModel());

            try
            {
                // The register edit is released first. The chosen path is saved only after
                // BeginPreview returns without throwing, so a file that fails to load leaves the
                // previous import path as the next default.
                _dataService.ClearRegisterEdit();
                var preview = _bankStatementImportService.BeginPreview(account.ID, path);
                _userSettingsService.UserSettings.CamtImportPath = path;
                _userSettingsService.Save();

                // A statement with no rows counts as success: a message names the file and no
                // popup is opened.
                if (preview.Rows == null || preview.Rows.Count == 0)
                {
                    _statusService.AddMessage(
                        MessageType.Success,
                        _multiLanguageService.GetValue("transactions/importNone", Path.GetFileName(path)),
                        2,
                        5);

                    return Ok(_statusService.GetStatusViewModel());
                }

                return StatusWithPopup("/transactions/importpreview");
            }
            catch (CamtImportException)
            {
                // CamtImportException is treated as unreadable input and only shown as a message.
                // Any other exception also goes through the exception handler with this
                // controller's logger.
                _statusService.AddMessage(
                    MessageType.Error,
                    _multiLanguageService.GetValue("transactions/importInvalid"),
                    2,
                    5);
            }
            catch (Exception exception)
            {
                _exceptionHandlerService.HandleException(exception, _logger);
                _statusService.AddMessage(
                    MessageType.Error,
                    _multiLanguageService.GetValue("transactions/importFailed"),
                    2,
                    5);
            }

            return Ok(_statusService.GetStatusViewModel());
        }

        [HttpGet]
        public IActionResult ImportPreview(string? popupId)
        {
            // BuildImportPreviewViewModel returns null when no preview is stored or it belongs to
            // another account; the expired model is shown instead.
            var model = BuildImportPreviewViewModel(popupId) ?? ExpiredImportPreview(popupId);
            return PartialView(model);
        }

        [HttpPost]
        public IActionResult ImportPreview(BankImportForm? form)
        {
            // The form is replaced with an empty one when binding produced null, so every later
            // branch can read its properties.
            form ??= new BankImportForm();
            var account = GetCurrentAccount();
            var preview = _bankStatementImportService.GetPreview();

            // The stored preview must still belong to the current account. Switching accounts
            // after opening the popup shows the expired view instead of committing rows into the
            // wrong account.
            if (account == null || preview == null || preview.AccountID != account.ID)
                return PartialView(ExpiredImportPreview(form.PopupID));

            // Button values are compared case-insensitively. Cancel discards the stored preview
            // and closes with the plain status model.
            if (string.Equals(form.Button, "cancel", StringComparison.OrdinalIgnoreCase))
            {
                _bankStatementImportService.ClearPreview();
                return Ok(_statusService.GetStatusViewModel());
            }

            // applyRules only re-renders the preview with rules run again over the posted values;
            // nothing is committed.
            if (string.Equals(form.Button, "applyRules", StringComparison.OrdinalIgnoreCase))
                return PartialView(BuildImportPreviewViewModel(form.PopupID, form, true) ?? ExpiredImportPreview(form.PopupID));

            // When no row is ticked, the preview is rebuilt from the posted values so the user's
            // edits stay, and an error is added unless the preview has expired.
            if (form.Rows == null || !form.Rows.Any(row => row != null && row.Import))
            {
                var invalid = BuildImportPreviewViewModel(form.PopupID, form) ?? ExpiredImportPreview(form.PopupID);
                if (!invalid.Expired)
                    invalid.Error = _multiLanguageService.GetValue("transactions/import/noneSelected");

                return PartialView(invalid);
            }

            var commits = new List<BankImportCommit>();
            // Posted and stored rows are paired by index up to the shorter list. With 12 posted
            // rows and 10 preview rows only indexes 0 to 9 are read, and extra posted rows are
            // ignored.
            var count = Math.Min(form.Rows.Count, preview.Rows.Count);
            for (var i = 0; i < count; i++)
            {
                // A null posted row or one without Import is skipped. Its index is still consumed,
                // so RowIndex keeps pointing into the stored preview.
                var row = form.Rows[i];
                if (row == null || !row.Import)
                    continue;

                // Date, amount and bank reference come from the stored preview, not from the form.
                // Recipient, category, purpose and splits come from what the user posted.
                var source = preview.Rows[i];
                commits.Add(new BankImportCommit
                {
                    RowIndex = i,
                    BankReference = source.BankReference,
                    Edit = new RegisterTransactionEdit
                    {
                        Date = source.Date,
                        RecipientName = row.Recipient,
                        CategoryKind = Features.Data.TransferCategoryText.NormalizeKind(row.CategoryKind, row.Category, _multiLanguageService),
                        CategoryName = row.Category,
                        SubCategoryName = row.SubCategory,
                        Purpose = row.Purpose,
                        Amount = source.Amount,
                        AmountSpecified = true,
                        AmountValid = true,
                        CreatePayee = true,
                        Splits = RegisterRowHelper.MapSplits(row.Splits)
                    }
                });
            }

            // Ticked rows that all lie beyond the stored preview yield no commits and get the same
            // none-selected error.
            if (commits.Count == 0)
            {
                var invalid = BuildImportPreviewViewModel(form.PopupID, form) ?? ExpiredImportPreview(form.PopupID);
                if (!invalid.Expired)
                    invalid.Error = _multiLanguageService.GetValue("transactions/import/noneSelected");

                return PartialView(invalid);
            }

            try
            {
                // A result with an ErrorKey rejects the commit. The popup is re-rendered with the
                // message, and the failing row index and field are highlighted.
                var result = _bankStatementImportService.Commit(account.ID, commits);
                if (!string.IsNullOrEmpty(result.ErrorKey))
                {
                    var error = BuildImportPreviewViewModel(form.PopupID, form) ?? ExpiredImportPreview(form.PopupID);
                    if (!error.Expired)
                    {
                        error.Error = _multiLanguageService.GetValue(result.ErrorKey);
                        error.InvalidRowIndex = result.ErrorRowIndex;
                        error.InvalidField = result.ErrorField;
                    }

                    return PartialView(error);
                }

                // Rows the preview already skipped are added to the commit result's skipped count
                // before the success message is built.
                result.SkippedInvalid += preview.SkippedInvalid;
                _statusService.RefreshArea(Area.Transactions);
                _statusService.AddMessage(MessageType.Success, ImportMessage(result, preview.FileName), 2, 5);
                _statusService.NotifyChanged();
                return Ok(_statusService.GetStatusViewModel());
            }
            catch (Exception exception)
            {
                // An unexpected failure is handled and logged. The popup stays open with the
                // user's edits and a generic failure message instead of closing.
                _exceptionHandlerService.HandleException(exception, _logger);
                var error = BuildImportPreviewViewModel(form.PopupID, form) ?? ExpiredImportPreview(form.PopupID);
                if (!error.Expired)
                    error.Error = _multiLanguageService.GetValue("transactions/importFailed");

                return PartialView(error);
            }
        }

        /// <summary>
        /// Only "xlsx" or "csv" in any case are accepted. Any other value, or none, returns the
        /// status model without a message or a dialog.
        /// </summary>
        public IActionResult Export(string? format)
        {
            if (!TryParseExportFormat(format, out var exportFormat))
                return Ok(_statusService.GetStatusViewModel());

            var account = GetCurrentAccount();

            if (account == null)
                return Ok(_statusService.GetStatusViewModel());

            // Xlsx exports default to ".xlsx" and every other format to ".csv"; the same value is
            // used for the suggested name and for EnsureExtension.
            var defaultExtension = exportFormat == TransactionExportFormat.Xlsx ? ".xlsx" : ".csv";
            var path = _nativeDialogService.ShowSaveFile(
                _multiLanguageService.GetValue("transactions/exportDialogTitle"),
                GetExportDefaultPath(account.Name, defaultExtension),
                GetExportFilters(exportFormat));

            if (string.IsNullOrEmpty(path))
                return Ok(_statusService.GetStatusViewModel());

            // The chosen path is made absolute before EnsureExtension is applied with the format's
            // extension, and that final path is used for writing, saving the setting and the
            // message.
            path = PathHelper.EnsureExtension(Path.GetFullPath(path), defaultExtension);

            try
            {
                // The current sort and column filters are passed, so the file holds the rows the
                // register shows. The returned count is used in the success message.
                var exported = _transactionExportService.ExportAccount(account.ID, account.Name, GetSort(), CurrentFilter(account), exportFormat, path);
                // The path is saved only after a successful export. GetExportDefaultPath reuses
                // its folder, and GetImportDefaultPath falls back to it.
                _userSettingsService.UserSettings.TransactionExportPath = path;
                _userSettingsService.Save();

                // Opening the file has its own try, so a missing default application only logs a
                // warning and the export is still reported as a success.
                try
                {
                    PathHelper.OpenWithDefaultApp(path);
                }
                catch (Exception openException)
                {
                    _logger.LogWarning(openException, "Could not open exported file {FileName}", Path.GetFileName(path));
                }

                _statusService.AddMessage(
                    MessageType.Success,
                    _multiLanguageService.GetValue("transactions/exported", exported.ToString(CultureInfo.CurrentCulture), Path.GetFileName(path)),
                    2,
                    5);
            }
            catch (Exception exception)
            {
                _exceptionHandlerService.HandleException(exception, _logger);
                _statusService.AddMessage(
                    MessageType.Error,
                    _multiLanguageService.GetValue("transactions/exportFailed"),
                    2,
                    5);
            }

            return Ok(_statusService.GetStatusViewModel());
        }

        [HttpPost]
        public IActionResult Sort()
        {
            // GetSort has already mapped unknown stored values to DateDescending, so any stored
            // value other than DateDescending becomes DateDescending after this toggle, and
            // DateDescending becomes DateAscending.
            var sort = GetSort() == TransactionsSort.DateDescending
                ? TransactionsSort.DateAscending
                : TransactionsSort.DateDescending;
            _userSettingsService.UserSettings.CurrentTransactionsSort = sort;
            _userSettingsService.Save();
            // The register is rebuilt from the first window for the new sort, not from the old
            // scroll position.
            return Table();
        }

        [HttpPost]
        public IActionResult Filter(RegisterFilterForm form)
        {
            form ??= new RegisterFilterForm();
            // The column is trimmed before lookup, and an unknown column is a 400 with no body.
            var column = form.Column?.Trim();
            if (!RegisterFilterColumns.TryGetKind(column, out var kind))
                return BadRequest();

            var account = GetCurrentAccount();
            // Without a current account there is nothing to filter; the register is re-rendered
            // unchanged.
            if (account == null)
                return Table();

            // Filters are stored per document path and account ID, so the same column can hold
            // different criteria in another file or account.
            var path = _dataService.CurrentPath;
            // Unlike the import buttons, "clear" is matched ordinally, so its case must match
            // exactly.
            if (string.Equals(form.Button?.Trim(), "clear", StringComparison.Ordinal))
            {
                _registerFilterService.ClearColumn(path, account.ID, column!);
                return Table();
            }

            // When a date or number does not parse, the ColumnFilter dialog is returned with
            // status 400. It shows the raw posted text and marks the failing fields, and the
            // stored filter stays untouched.
            if (!TryBuildColumnFilter(form, kind, out var columnFilter, out var errorKey, out var exactInvalid, out var fromInvalid, out var toInvalid))
            {
                var error = ColumnFilterError(column!, kind, form, errorKey!, exactInvalid, fromInvalid, toInvalid, CurrentFilter(account));
                var errorResult = PartialView("ColumnFilter", error);
                errorResult.StatusCode = 400;
                return errorResult;
            }

            _registerFilterService.SetColumn(path, account.ID, column!, columnFilter!);
            return Table();
        }

        public IActionResult InfinityLoad(int skip, int take = 0)
        {
            // A take of zero, a negative take or one above 500 becomes 500: take 800 loads 500
            // rows. skip is passed on as given.
            if (take <= 0 || take > _take)
                take = _take;

            var accounts = _dataService.Accounts;
            var accountId = _userSettingsService.UserSettings.CurrentAccountID;
            // Unlike BuildRegisterViewModel, this path neither saves the fallback account nor
            // releases the register edit, because it only appends rows.
            var account = accounts.FirstOrDefault(item => item.ID == accountId) ?? accounts.FirstOrDefault();
            var sort = GetSort();
            var model = BuildViewModel(account, accounts, sort, CurrentFilter(account), skip, take);

            return PartialView("Rows", model);
        }

        public IActionResult ContextNav(string? ids, int? anchorId)
        {
            // NewId counts as an anchor, so the unsaved placeholder row can be edited; InsertId
            // cannot.
            var hasAnchor = anchorId.HasValue && anchorId.Value != TransactionRegisterRow.InsertId;
            var anchorSavedAndNotNew = false;
            // Add is offered only for a stored row in the current account. GetRegisterRow returns
            // null for any other account or a missing ID.
            if (anchorId.HasValue && anchorId.Value != TransactionRegisterRow.NewId && anchorId.Value != TransactionRegisterRow.InsertId)
            {
                var anchor = GetRegisterRow(anchorId.Value);
                anchorSavedAndNotNew = anchor != null && !anchor.IsUnsaved;
            }

            // Delete needs a non-empty selection under 2000 characters and is never offered from
            // the placeholder row.
            var canDelete = !string.IsNullOrEmpty(ids) && ids.Length < 2000;
            if (anchorId == TransactionRegisterRow.NewId)
                canDelete = false;
            var canMove = TryGetMoveTargets(ids, out _, out _, out _);
            var canCombine = CountCombineCandidates(ids) >= 2;
            // When no action applies, 204 tells the client to show no menu.
            if (!hasAnchor && !anchorSavedAndNotNew && !canDelete && !canMove && !canCombine)
                return NoContent();

            return PartialView(new TransactionsContextNavViewModel
            {
                IDs = ids ?? string.Empty,
                AnchorId = hasAnchor ? anchorId : null,
                CanEdit = hasAnchor,
                CanAdd = anchorSavedAndNotNew,
                CanMove = canMove,
                CanCombine = canCombine,
                CanDelete = canDelete
            });
        }

        public IActionResult InsertRow(int anchorId)
        {
            // The anchor must be a stored row of the current account; the placeholder or a missing
            // ID gives 404.
            var anchor = GetRegisterRow(anchorId);
            if (anchor == null || anchor.IsUnsaved)
                return NotFound();

            // The single edit slot is claimed under InsertId. If another row holds it,
            // RegisterEditConflict returns 409 with that row's ID.
            if (!_dataService.TryBeginRegisterEdit(TransactionRegisterRow.InsertId))
                return RegisterEditConflict();

            // The inserted row takes the anchor's date and ID. Required flags use no transaction,
            // so the category is required whenever the document setting asks for it.
            var model = TransactionRegisterRow.Inserted(anchor.Date, anchor.ID);
            ApplyRequiredFlags(model, null);
            RegisterRowHelper.FillLookups(model, _dataService, _multiLanguageService, null);
            return PartialView("EditRow", model);
        }

        public IActionResult EditRow(int id)
        {
            // NewId yields the placeholder only when a document is open. Other IDs must belong to
            // the current account.
            var model = GetRegisterRow(id);
            if (model == null)
                return NotFound();

            if (!_dataService.TryBeginRegisterEdit(id))
                return RegisterEditConflict();

            // Lookups are filled with the stored transaction, so the edit row can show that
            // transaction's existing category state.
            RegisterRowHelper.FillLookups(model, _dataService, _multiLanguageService, _dataService.GetTransaction(id));
            return PartialView("EditRow", model);
        }

        public IActionResult Row(int id)
        {
            // The inserted row has no stored transaction to show. The edit is released and 204
            // lets the client drop the row.
            if (id == TransactionRegisterRow.InsertId)
            {
                _dataService.TryEndRegisterEdit(id);
                return NoContent();
            }

            var model = GetRegisterRow(id);
            if (model == null)
                return NotFound();

            // The edit is released only after the row was found; the read-only row is then
            // returned.
            _dataService.TryEndRegisterEdit(id);
            return PartialView("Row", model);
        }

        [HttpPost]
        public IActionResult Save(EditTransactionForm form)
        {
            // Whether the user entered any amount is kept apart from whether it parsed, so the
            // data service can tell a missing amount from a malformed one.
            var amountEntered = !string.IsNullOrWhiteSpace(form.Payment) || !string.IsNullOrWhiteSpace(form.Deposit);
            var amountValid = MoneyText.TryParseRegisterAmount(form.Payment, form.Deposit, out var amount);
            var edit = RegisterRowHelper.ToEdit(form, amount, amountEntered, amountValid, _multiLanguageService);

            if (form.ID == TransactionRegisterRow.NewId || form.ID == TransactionRegisterRow.InsertId)
            {
                // A create failure, or success with no created transaction, is reported in this
                // order: a confirmation request (400 JSON), a validation error (400 status model),
                // otherwise 409.
                if (!_dataService.TryCreateRegisterTransaction(edit, out var created, out var errorKey, out var errorField, out var confirmField)
                    || created == null)
                {
                    if (confirmField != null)
                        return RegisterConfirm(confirmField);

                    if (errorKey != null)
                        return RegisterInvalid(errorKey, errorField);

                    return RegisterEditConflict();
                }

                // The client is told to reload around the new ID after an insert, or when the new
                // transaction is not the latest in its account. A plain new row that is the latest
                // needs no reload.
                if (form.ID == TransactionRegisterRow.InsertId || !_dataService.IsLatestInAccount(created.ID))
                    Response.Headers["X-Register-Refresh"] = created.ID.ToString(CultureInfo.InvariantCulture);

                _statusService.NotifyChanged();
                // Row renders the created transaction and also calls TryEndRegisterEdit with its
                // ID.
                return Row(created.ID);
            }

            // An update must target an existing transaction, or the response is 404; the account
            // check is left to TryUpdateRegisterTransaction.
            var previous = _dataService.GetTransaction(form.ID);
            if (previous == null)
                return NotFound();

            // The old day and amount are copied into locals before the update so they can be
            // compared with the edit afterwards.
            var oldDate = previous.Date.Date;
            var oldAmount = previous.Amount;
            if (!_dataService.TryUpdateRegisterTransaction(form.ID, edit, out var updateErrorKey, out var updateErrorField, out var updateConfirmField))
            {
                if (updateConfirmField != null)
                    return RegisterConfirm(updateConfirmField);

                if (updateErrorKey != null)
                    return RegisterInvalid(updateErrorKey, updateErrorField);

                return RegisterEditConflict();
            }

            // An unset edit date is compared as today. A change of day or amount, both of which
            // drive the date sort or the Balance column, sends X-Register-Refresh; a text-only
            // change does not.
            var newDate = (edit.Date == default ? DateTime.Today : edit.Date).Date;
            if (oldDate != newDate || oldAmount != edit.Amount)
                Response.Headers["X-Register-Refresh"] = form.ID.ToString(CultureInfo.InvariantCulture);

            return Row(form.ID);
        }

        public IActionResult SplitsDialog(string? popupId, int? transactionId)
        {
            // Category lists are always filled, so the dialog also works for a row that has not
            // been saved yet.
            var lookup = _dataService.GetCategoryRegisterLookup();
            var model = new SplitsDialogViewModel
            {
                PopupID = popupId,
                ExpendituresCaption = _multiLanguageService.GetValue("transactions/categories/expenditures"),
                RevenuesCaption = _multiLanguageService.GetValue("transactions/categories/revenues"),
                ExpenditureNames = lookup.ExpenditureNames,
                RevenueNames = lookup.RevenueNames,
                CategorySubLists = lookup.SubLists,
                CategoryRequired = _dataService.DocumentSettings.MainCategoryRequired
            };

            // With a positive transaction ID the transaction must exist and already have splits,
            // otherwise 404. Null or zero opens an empty dialog.
            if (transactionId.HasValue && transactionId.Value > 0)
            {
                var transaction = _dataService.GetTransaction(transactionId.Value);
                if (transaction == null || transaction.Splits == null || transaction.Splits.Count == 0)
                    return NotFound();

                var state = _dataService.GetRegisterCategoryEditState(transaction);
                model.TransactionID = transactionId.Value;
                // The parent amount is shown unsigned with two invariant decimals: -12.5 becomes
                // "12.50".
                model.ParentAmount = Math.Abs(transaction.Amount).ToString("0.00", CultureInfo.InvariantCulture);
                model.Lines = state.Splits;
            }

            return PartialView(model);
        }

        [HttpPost]
        public IActionResult SaveSplits(int id, List<EditSplitForm>? splits)
        {
            // A failure with an error key becomes a 400 with a status message; a failure without a
            // key is treated as a missing transaction (404).
            if (!_dataService.TryUpdateRegisterSplits(id, RegisterRowHelper.MapSplits(splits), out var errorKey, out _))
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
                    return BadRequest(_statusService.GetStatusViewModel());
                }

                return NotFound();
            }

            // Success renders the row through Row, which also calls TryEndRegisterEdit for that
            // ID.
            return Row(id);
        }

        /// <summary>
        /// A null name is shown as an empty string.
        /// </summary>
        public IActionResult ConfirmPayee(string? popupId, string? name)
            => PartialView(new ConfirmPayeeDialogViewModel
            {
                PopupID = popupId,
                Name = name ?? string.Empty
            });

        /// <summary>
        /// Count is the number of non-empty comma-separated entries, which are not parsed: "3,,x,7"
        /// gives 3, while ParseIds in Delete keeps 3 and 7.
        /// </summary>
        public IActionResult DeleteDialog(string? popupId, string? ids)
            => PartialView(new DeleteTransactionsDialogViewModel
            {
                PopupID = popupId,
                IDs = ids,
                Count = string.IsNullOrWhiteSpace(ids) ? 0 : ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Length
            });

        public IActionResult MoveDialog(string? popupId, string? ids)
        {
            // The same checks as the context menu apply. A selection without movable transactions
            // or without any destination account is a 404.
            if (!TryGetMoveTargets(ids, out var transactionIds, out var destinations, out var includesTransfer))
                return NotFound();

            return PartialView(new MoveTransactionsDialogViewModel
            {
                PopupID = popupId,
                IDs = ids ?? string.Empty,
                Count = transactionIds.Count,
                IncludesTransfer = includesTransfer,
                Accounts = destinations
            });
        }

        public IActionResult CombineDialog(string? popupId, string? ids, int anchorId)
        {
            // Fewer than two distinct positive IDs cannot be combined, so the dialog is not shown.
            var count = CountCombineCandidates(ids);
            if (count < 2)
                return NotFound();

            return PartialView(new CombineTransactionsDialogViewModel
            {
                PopupID = popupId,
                IDs = ids ?? string.Empty,
                AnchorID = anchorId,
                Count = count
            });
        }

        [HttpPost]
        public IActionResult Combine(CombineTransactionsForm? form)
        {
            form ??= new CombineTransactionsForm();

            // ParseIds keeps duplicates and negative IDs; TryCombineRegisterTransactions receives
            // them together with the anchor the user chose.
            if (!_dataService.TryCombineRegisterTransactions(ParseIds(form.IDs), form.AnchorID, out var errorKey))
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
                    return BadRequest(_statusService.GetStatusViewModel());
                }

                return NotFound();
            }

            // On success a message is added and the Transactions area is refreshed, so the client
            // reloads the register.
            _statusService.AddMessage(
                MessageType.Success,
                _multiLanguageService.GetValue("transactions/combined"),
                2,
                5);
            _statusService.RefreshArea(Area.Transactions);

            return Ok(_statusService.GetStatusViewModel());
        }

        [HttpPost]
        public IActionResult Move(MoveTransactionsForm? form)
        {
            form ??= new MoveTransactionsForm();

            // A failure with an error key is a 400 with the message; a failure without a key is a
            // 404.
            if (!_dataService.TryMoveRegisterTransactions(ParseIds(form.IDs), form.AccountID, out var moved, out var errorKey))
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
                    return BadRequest(_statusService.GetStatusViewModel());
                }

                return NotFound();
            }

            // An account name that cannot be found leaves the destination text empty in the
            // message.
            var destination = _dataService.GetAccountName(form.AccountID) ?? string.Empty;
            // One moved row gets the singular message and more get the plural with a count. Zero
            // moves produce no message and no refresh but still answer 200.
            if (moved == 1)
            {
                _statusService.AddMessage(
                    MessageType.Success,
                    _multiLanguageService.GetValue("transactions/movedOne", destination),
                    2,
                    5);
            }
            else if (moved > 1)
            {
                _statusService.AddMessage(
                    MessageType.Success,
                    _multiLanguageService.GetValue("transactions/movedMany", moved.ToString(CultureInfo.CurrentCulture), destination),
                    2,
                    5);
            }

            if (moved > 0)
                _statusService.RefreshArea(Area.Transactions);

            return Ok(_statusService.GetStatusViewModel());
        }

        [HttpPost]
        public IActionResult Delete(string? ids)
        {
            // Unlike Combine and Move, this action does no error handling of its own; the returned
            // count alone decides the message and the refresh.
            var deleted = _dataService.DeleteRegisterTransactions(ParseIds(ids));
            if (deleted == 1)
            {
                _statusService.AddMessage(
                    MessageType.Success,
                    _multiLanguageService.GetValue("transactions/deletedOne"),
                    2,
                    5);
            }
            else if (deleted > 1)
            {
                _statusService.AddMessage(
                    MessageType.Success,
                    _multiLanguageService.GetValue("transactions/deletedMany", deleted.ToString(CultureInfo.CurrentCulture)),
                    2,
                    5);
            }

            if (deleted > 0)
                _statusService.RefreshArea(Area.Transactions);

            return Ok(_statusService.GetStatusViewModel());
        }

        /// <summary>
        /// Collects the found transactions and the accounts they may move to. Each found
        /// transaction's own account is excluded, and so are the linked account and the account of
        /// the counter-transaction for transfers. A transfer between accounts 1 and 2 with accounts
        /// 1, 2 and 3 present leaves only 3. Destinations are sorted open before closed, then by
        /// name or alias ignoring case. The result is true only when at least one transaction was
        /// found and at least one destination remains.
        /// </summary>
        private bool TryGetMoveTargets(string? ids, out List<int> transactionIds, out List<Account> destinations, out bool includesTransfer)
        {
            transactionIds = new List<int>();
            destinations = new List<Account>();
            includesTransfer = false;
            // A selection string of 2000 or more characters, or no open document, is rejected
            // before any ID is parsed.
            if (string.IsNullOrEmpty(ids) || ids.Length >= 2000 || !_dataService.HasDocument)
                return false;

            var selected = new HashSet<int>();
            // Only positive IDs count, and the HashSet drops duplicates: "4,4,-1" selects only 4.
            foreach (var id in ParseIds(ids))
            {
                if (id > 0)
                    selected.Add(id);
            }

            if (selected.Count == 0)
                return false;

            var belongsToAccounts = new HashSet<int>();
            foreach (var id in selected)
            {
                var transaction = _dataService.GetTransaction(id);
                // IDs with no stored transaction are skipped rather than failing the selection.
                if (transaction == null)
                    continue;

                transactionIds.Add(transaction.ID);
                belongsToAccounts.Add(transaction.AccountID);
                // The pattern matches only a non-null, non-zero linked account.
                if (transaction.LinkedAccountID is { } linkedAccountID and not 0)
                {
                    includesTransfer = true;
                    belongsToAccounts.Add(linkedAccountID);
                }

                // A transfer ID equal to the transaction's own ID is ignored, so a row that refers
                // to itself is not treated as a transfer.
                if (transaction.TransferTransactionID is { } transferTransactionID and not 0 && transferTransactionID != transaction.ID)
                {
                    includesTransfer = true;
                    var transfer = _dataService.GetTransaction(transferTransactionID);
                    if (transfer != null)
                        belongsToAccounts.Add(transfer.AccountID);

                    // A selection that contains both legs of one transfer cannot be moved to other accounts.
                    if (selected.Contains(transferTransactionID))
                    {
                        // All outputs are reset so callers see an empty result together with
                        // false.
                        transactionIds.Clear();
                        destinations.Clear();
                        includesTransfer = false;
                        return false;
                    }
                }
            }

            if (transactionIds.Count == 0)
                return false;

            foreach (var account in _dataService.Accounts)
            {
                if (!belongsToAccounts.Contains(account.ID))
                    destinations.Add(account);
            }

            destinations.Sort((left, right) =>
            {
                // false sorts before true, so open accounts come first.
                var closed = left.IsClosed.CompareTo(right.IsClosed);
                if (closed != 0)
                    return closed;

                return string.Compare(left.Name ?? left.Alias ?? string.Empty, right.Name ?? right.Alias ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
            });
            return destinations.Count > 0;
        }

        /// <summary>
        /// Counts distinct positive IDs with the same 2000-character limit as move and delete:
        /// "5,5,-3,8" gives 2.
        /// </summary>
        private static int CountCombineCandidates(string? ids)
        {
            if (string.IsNullOrEmpty(ids) || ids.Length >= 2000)
                return 0;

            var selected = new HashSet<int>();
            foreach (var id in ParseIds(ids))
            {
                if (id > 0)
                    selected.Add(id);
            }

            return selected.Count;
        }

        /// <summary>
        /// Parses comma-separated invariant integers, dropping unparsable parts and zeros but
        /// keeping negatives, duplicates and order: "4,abc,0,-2,4" gives [4, -2, 4].
        /// NumberStyles.Integer also accepts surrounding spaces and a leading sign.
        /// </summary>
        private static List<int> ParseIds(string? ids)
        {
            var result = new List<int>();

            if (string.IsNullOrWhiteSpace(ids))
                return result;

            foreach (var part in ids.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id != 0)
                    result.Add(id);
            }

            return result;
        }

        private TransactionsViewModel BuildRegisterViewModel(int? accountID, int? skip = null, int? take = null, int? focusID = null)
        {
            var resolvedAccountID = accountID ?? _userSettingsService.UserSettings.CurrentAccountID;
            var accounts = _dataService.Accounts;
            var account = accounts.FirstOrDefault(item => item.ID == resolvedAccountID) ?? accounts.FirstOrDefault();

            // A fallback or newly chosen account is saved, so later actions that read
            // CurrentAccountID directly see the same account.
            if (account != null && _userSettingsService.UserSettings.CurrentAccountID != account.ID)
            {
                _userSettingsService.UserSettings.CurrentAccountID = account.ID;
                _userSettingsService.Save();
            }

            var sort = GetSort();
            var filter = CurrentFilter(account);
            // The default window is the first page for descending order and the last 500 rows for
            // ascending order.
            var pageSkip = GetInitialSkip(account, sort, filter);
            var pageTake = _take;
            // A window is restored only when both skip and take are given and valid; otherwise the
            // default window stays.
            if (account != null && skip.HasValue && take.HasValue && skip.Value >= 0 && take.Value > 0)
            {
                // Restore the requested register window, capped at the maximum size.
                pageTake = Math.Min(take.Value, _maxRestoreTake);
                // This call is made only for the total; its returned list is discarded.
                _dataService.GetFilteredAndSortedTransactions(account.ID, sort, filter, 0, 0, out var total);
                pageSkip = skip.Value;
                // A skip past the end is pulled back to show the last pageTake rows: with total
                // 300, skip 400 and take 100, pageSkip becomes 200.
                if (pageSkip >= total)
                    pageSkip = Math.Max(0, total - pageTake);
            }

            // After navigating to a row outside the current window, widen the window until it is loaded.
            if (account != null && focusID.HasValue)
                IncludeInWindow(account, sort, filter, focusID.Value, ref pageSkip, ref pageTake);

            _statusService.NotifyChanged();

            var model = BuildViewModel(account, accounts, sort, filter, pageSkip, pageTake);
            // The view reports the page size, not the possibly larger restored window, as the size
            // for further loads.
            model.Take = _take;
            return model;
        }

        /// <summary>
        /// Widens the loaded window so <paramref name="focusID"/> is included: enough rows to reach its
        /// position, and for DateAscending enough rows below it so the page is not left unfilled.
        /// </summary>
        private void IncludeInWindow(Account account, TransactionsSort sort, RegisterFilter filter,
            int focusID, ref int pageSkip, ref int pageTake)
        {
            // A focus row not found under the current sort and filter leaves the window unchanged.
            // For descending order with pageSkip 0, pageTake 500 and index 730, needed is 731, so
            // pageTake becomes 731. For ascending order with total 2000, pageSkip 1500, pageTake
            // 500 and index 100, pageSkip becomes 100, needed becomes 2000, pageTake becomes 1900
            // and pageSkip stays 100, so rows 100 to 1999 are loaded.
            var index = _dataService.GetRegisterIndex(account.ID, sort, filter, focusID, out var total);
            if (index < 0)
                return;

            var needed = Math.Max(pageSkip + pageTake, index + 1);
            pageSkip = Math.Min(pageSkip, index);
            if (sort == TransactionsSort.DateAscending)
                needed = total; // page = whole tail, so the bottom is naturally included

            pageTake = Math.Min(needed - pageSkip, _maxRestoreTake);
            if (sort == TransactionsSort.DateAscending)
                pageSkip = Math.Max(0, total - pageTake);
        }

        private TransactionsSort GetSort()
        {
            // Stored sort values other than the two date orders fall back to DateDescending.
            var sort = _userSettingsService.UserSettings.CurrentTransactionsSort;
            if (sort != TransactionsSort.DateAscending && sort != TransactionsSort.DateDescending)
                sort = TransactionsSort.DateDescending;

            return sort;
        }

        private int GetInitialSkip(Account? account, TransactionsSort sort, RegisterFilter filter)
        {
            // In ascending order the newest rows are at the bottom, so the first view starts near
            // the end: a total of 1234 gives a skip of 734. A total of 500 or less starts at 0.
            if (account == null || sort != TransactionsSort.DateAscending)
                return 0;

            _dataService.GetFilteredAndSortedTransactions(account.ID, sort, filter, 0, 0, out var total);
            if (total <= _take)
                return 0;

            return total - _take;
        }

        private TransactionsViewModel BuildViewModel(Account? account, System.Collections.ObjectModel.ReadOnlyCollection<Account> accounts, TransactionsSort sort, RegisterFilter filter, int skip, int take)
        {
            var transactions = new List<Transaction>();
            var total = 0;

            // Without an account the list stays empty and the total stays 0, but accounts,
            // balances and column filters are still filled.
            if (account != null)
            {
                transactions = _dataService.GetFilteredAndSortedTransactions(account.ID, sort, filter, skip, take, out total);
            }

            return new TransactionsViewModel
            {
                Account = account,
                Accounts = accounts,
                AccountCurrencyCodes = AccountCurrencyCodes(accounts),
                AccountBalances = _dataService.GetBalancesAsOf(DateTime.Today),
                Transactions = transactions.Select(ToRegisterRow).ToList().AsReadOnly(),
                Sort = sort,
                Skipped = skip,
                Take = take,
                Total = total,
                HasDocument = _dataService.HasDocument,
                ColumnFilters = BuildColumnFilters(filter)
            };
        }

        private RegisterFilter CurrentFilter(Account? account)
        {
            // Without an account or a document path there is no key for stored filters, so a new
            // empty filter is used and not stored.
            if (account == null || string.IsNullOrEmpty(_dataService.CurrentPath))
                return new RegisterFilter();

            return _registerFilterService.Get(_dataService.CurrentPath, account.ID);
        }

        private IReadOnlyList<RegisterColumnFilterViewModel> BuildColumnFilters(RegisterFilter filter)
        {
            // Has one entry for every column in RegisterFilterColumns.All, active or not, in that
            // order.
            var result = new List<RegisterColumnFilterViewModel>(RegisterFilterColumns.All.Length);
            foreach (var column in RegisterFilterColumns.All)
                result.Add(ToColumnFilterViewModel(column, filter));

            return result;
        }

        private static RegisterColumnFilterViewModel ToColumnFilterViewModel(string column, RegisterFilter filter)
        {
            // The result of TryGetKind is ignored; an unknown column keeps the default kind.
            RegisterFilterColumns.TryGetKind(column, out var kind);
            var columnFilter = filter?.Get(column);

            return new RegisterColumnFilterViewModel
            {
                Column = column,
                Kind = kind,
                Text = columnFilter?.Text,
                Exact = FilterValueText(columnFilter?.ExactDate, columnFilter?.ExactNumber, columnFilter?.Exact),
                From = FilterValueText(columnFilter?.FromDate, columnFilter?.FromNumber, columnFilter?.From),
                To = FilterValueText(columnFilter?.ToDate, columnFilter?.ToNumber, columnFilter?.To),
                IsActive = columnFilter != null && columnFilter.IsActive,
                TextLabelKey = TextLabelKey(column)
            };
        }

        private RegisterColumnFilterViewModel ColumnFilterError(
            string column,
            RegisterFilterKind kind,
            RegisterFilterForm form,
            string errorKey,
            bool exactInvalid,
            bool fromInvalid,
            bool toInvalid,
            RegisterFilter stored)
        {
            // IsActive comes from the stored filter, because the invalid input was not saved.
            var current = stored?.Get(column);

            return new RegisterColumnFilterViewModel
            {
                Column = column,
                Kind = kind,
                Text = form.Text,
                Exact = form.Exact,
                From = form.From,
                To = form.To,
                IsActive = current != null && current.IsActive,
                Error = _multiLanguageService.GetValue(errorKey),
                ExactInvalid = exactInvalid,
                FromInvalid = fromInvalid,
                ToInvalid = toInvalid,
                TextLabelKey = TextLabelKey(column)
            };
        }

        /// <summary>Formats a loaded filter value for redisplay in the edit dialog.</summary>
        private static string? FilterValueText(DateTime? date, decimal? number, string? text)
        {
            // A date wins over a number, and a number wins over the stored text.
            if (date.HasValue)
                return DateText.FormatInput(date.Value);

            if (number.HasValue)
                return MoneyText.FormatInput(number.Value);

            return text;
        }

        private static string? TextLabelKey(string column)
        {
            // Only the three text columns have a label key; any other column gets null.
            return column switch
            {
                "recipient" => "fields/recipient",
                "category" => "fields/category",
                "purpose" => "fields/purpose",
                _ => null
            };
        }

        /// <summary>
        /// Builds and validates the criteria posted by the column filter dialog. Returns <c>false</c> with the failing
        /// field flags and a message key when a date/number does not parse; text needs no validation.
        /// </summary>
        private bool TryBuildColumnFilter(RegisterFilterForm form, RegisterFilterKind kind, out RegisterColumnFilter? filter,
            out string? errorKey, out bool exactInvalid, out bool fromInvalid, out bool toInvalid)
        {
            filter = null;
            errorKey = null;
            exactInvalid = false;
            fromInvalid = false;
            toInvalid = false;

            switch (kind)
            {
                // Text only needs trimming. Blank or whitespace input leaves the filter null and
                // still succeeds.
                case RegisterFilterKind.Text:
                {
                    var text = string.IsNullOrWhiteSpace(form.Text) ? null : form.Text.Trim();
                    if (text != null)
                        filter = new RegisterColumnFilter { Text = text };

                    return true;
                }
                case RegisterFilterKind.Date:
                {
                    // All three fields are parsed before failing, so every invalid field is
                    // flagged in the same response.
                    var exactOk = TryParseOptionalDate(form.Exact, out var exactDate);
                    var fromOk = TryParseOptionalDate(form.From, out var fromDate);
                    var toOk = TryParseOptionalDate(form.To, out var toDate);
                    exactInvalid = !exactOk;
                    fromInvalid = !fromOk;
                    toInvalid = !toOk;
                    if (!exactOk || !fromOk || !toOk)
                    {
                        errorKey = "filters/invalidDate";
                        return false;
                    }

                    // All three fields blank means no criteria: success with a null filter.
                    if (!exactDate.HasValue && !fromDate.HasValue && !toDate.HasValue)
                        return true;

                    filter = new RegisterColumnFilter();
                    if (exactDate.HasValue)
                    {
                        filter.ExactDate = exactDate;
                        // Each date is kept both as a DateTime and as invariant text in the
                        // year-month-day form built here.
                        filter.Exact = exactDate.Value.ToString("yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
                    }

                    if (fromDate.HasValue)
                    {
                        filter.FromDate = fromDate;
                        filter.From = fromDate.Value.ToString("yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
                    }

                    if (toDate.HasValue)
                    {
                        filter.ToDate = toDate;
                        filter.To = toDate.Value.ToString("yyyy'-'MM'-'dd", CultureInfo.InvariantCulture);
                    }

                    return true;
                }
                // Any kind other than Text and Date is parsed as a number.
                default:
                {
                    var exactOk = TryParseOptionalNumber(form.Exact, out var exactNumber);
                    var fromOk = TryParseOptionalNumber(form.From, out var fromNumber);
                    var toOk = TryParseOptionalNumber(form.To, out var toNumber);
                    exactInvalid = !exactOk;
                    fromInvalid = !fromOk;
                    toInvalid = !toOk;
                    if (!exactOk || !fromOk || !toOk)
                    {
                        errorKey = "filters/invalidNumber";
                        return false;
                    }

                    if (!exactNumber.HasValue && !fromNumber.HasValue && !toNumber.HasValue)
                        return true;

                    filter = new RegisterColumnFilter();
                    if (exactNumber.HasValue)
                    {
                        filter.ExactNumber = exactNumber;
                        // For numbers the stored text is the user's trimmed input rather than a
                        // reformatted value.
                        filter.Exact = form.Exact!.Trim();
                    }

                    if (fromNumber.HasValue)
                    {
                        filter.FromNumber = fromNumber;
                        filter.From = form.From!.Trim();
                    }

                    if (toNumber.HasValue)
                    {
                        filter.ToNumber = toNumber;
                        filter.To = form.To!.Trim();
                    }

                    return true;
                }
            }
        }

        private static bool TryParseOptionalDate(string? value, out DateTime? date)
        {
            date = null;
            // Blank input is valid and means the bound is not set.
            if (string.IsNullOrWhiteSpace(value))
                return true;

            if (!DateText.TryParse(value, out var parsed))
                return false;

            // The time part is dropped, so a date bound always covers the whole day.
            date = parsed.Date;
            return true;
        }

        private static bool TryParseOptionalNumber(string? value, out decimal? number)
        {
            number = null;
            // Blank input is valid and yields a null number.
            if (string.IsNullOrWhiteSpace(value))
                return true;

            if (!MoneyText.TryParse(value, out var parsed))
                return false;

            number = parsed;
            return true;
        }

        private Dictionary<int, string> AccountCurrencyCodes(System.Collections.ObjectModel.ReadOnlyCollection<Account> accounts)
        {
            // Maps each account ID to its currency code, using an empty string when
            // GetCurrencyCode returns null.
            return accounts.ToDictionary(item => item.ID, item => _dataService.GetCurrencyCode(item.CurrencyID) ?? string.Empty);
        }

        private TransactionRegisterRow ToRegisterRow(Transaction transaction)
        {
            var row = new TransactionRegisterRow
            {
                ID = transaction.ID,
                Date = transaction.Date,
                RecipientName = _dataService.GetPayeeName(transaction.PayeeID),
                CategoryName = RegisterText.Category(transaction, _dataService, _multiLanguageService),
                Purpose = RegisterText.Purpose(transaction),
                Amount = transaction.Amount,
                Balance = transaction.Balance,
                IsSplit = transaction.Splits != null && transaction.Splits.Count > 0
            };
            ApplyRequiredFlags(row, transaction);
            return row;
        }

        private void ApplyRequiredFlags(TransactionRegisterRow row, Transaction? transaction)
        {
            var settings = _dataService.DocumentSettings;
            row.RecipientRequired = settings.RecipientRequired;
            // A null transaction is used for new, inserted and placeholder rows, so only the
            // document setting decides whether their category is required.
            row.CategoryRequired = settings.MainCategoryRequired && (transaction == null || CategoryApplies(transaction));
        }

        private static bool CategoryApplies(Transaction transaction)
        {
            // Transfers, meaning a non-null and non-zero linked account, and transactions with
            // splits never require a main category.
            if (transaction.LinkedAccountID != null && transaction.LinkedAccountID != 0)
                return false;

            if (transaction.Splits != null && transaction.Splits.Count > 0)
                return false;

            return true;
        }

        private IActionResult RegisterInvalid(string errorKey, string? field)
        {
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
            // X-Row-Invalid marks the row as failed, and X-Row-Invalid-Field names the field when
            // one is known. The body is the status model carrying the error message.
            Response.Headers["X-Row-Invalid"] = "1";
            if (!string.IsNullOrEmpty(field))
                Response.Headers["X-Row-Invalid-Field"] = field;

            return BadRequest(_statusService.GetStatusViewModel());
        }

        private IActionResult RegisterConfirm(string field)
        {
            // Asks the client to confirm the named field. The field is sent in a header and in a
            // JSON body with status 400, and no status message is added.
            Response.Headers["X-Register-Confirm"] = field;
            return new JsonResult(new { field }) { StatusCode = StatusCodes.Status400BadRequest };
        }

        private IActionResult RegisterEditConflict()
        {
            var id = _dataService.RegisterEditTransactionId;
            // The ID of the row that currently holds the edit is sent when there is one; the
            // response is 409 in either case.
            if (id != null)
                Response.Headers["X-Register-Edit-Id"] = id.Value.ToString(CultureInfo.InvariantCulture);

            return Conflict();
        }

        private TransactionRegisterRow? GetRegisterRow(int id)
        {
            if (id == TransactionRegisterRow.NewId)
            {
                // The placeholder exists only while a document is open.
                if (!_dataService.HasDocument)
                    return null;

                var placeholder = TransactionRegisterRow.Placeholder();
                ApplyRequiredFlags(placeholder, null);
                return placeholder;
            }

            var model = _dataService.GetTransaction(id);
            if (model == null)
                return null;

            var accountID = _userSettingsService.UserSettings.CurrentAccountID;
            // The transaction is compared with the saved CurrentAccountID itself, not with the
            // fallback account, and a transaction from another account is treated as missing.
            if (model.AccountID != accountID)
                return null;

            return ToRegisterRow(model);
        }

        private Account? GetCurrentAccount()
        {
            // Without an open document there is no account. With a document but no accounts,
            // FirstOrDefault also gives null.
            if (!_dataService.HasDocument)
                return null;

            var accounts = _dataService.Accounts;
            var accountId = _userSettingsService.UserSettings.CurrentAccountID;
            return accounts.FirstOrDefault(item => item.ID == accountId) ?? accounts.FirstOrDefault();
        }

        private static bool TryParseExportFormat(string? format, out TransactionExportFormat exportFormat)
        {
            if (string.Equals(format, "xlsx", StringComparison.OrdinalIgnoreCase))
            {
                exportFormat = TransactionExportFormat.Xlsx;
                return true;
            }

            if (string.Equals(format, "csv", StringComparison.OrdinalIgnoreCase))
            {
                exportFormat = TransactionExportFormat.Csv;
                return true;
            }

            // Csv is only a required value for the out parameter when the result is false.
            exportFormat = TransactionExportFormat.Csv;
            return false;
        }

        private string GetExportDefaultPath(string accountName, string extension)
        {
            // The folder of the last export is used while it still exists, otherwise the user
            // folder. The file name comes from the sanitized account name with "Account" as the
            // fallback.
            var directory = UserSettingsService.GetUserFolder();
            var previous = _userSettingsService.UserSettings.TransactionExportPath;
            if (!string.IsNullOrWhiteSpace(previous))
            {
                var previousDirectory = Path.GetDirectoryName(previous);
                if (!string.IsNullOrEmpty(previousDirectory) && Directory.Exists(previousDirectory))
                    directory = previousDirectory;
            }

            return Path.Combine(directory, PathHelper.SanitizeFileName(accountName, "Account") + extension);
        }

        private string GetImportDefaultPath()
        {
            // Returns a full file path where one was saved: the last import file first, then the
            // last export file, then only the user folder.
            var previous = _userSettingsService.UserSettings.CamtImportPath;
            if (!string.IsNullOrWhiteSpace(previous))
                return previous;

            previous = _userSettingsService.UserSettings.TransactionExportPath;
            if (!string.IsNullOrWhiteSpace(previous))
                return previous;

            return UserSettingsService.GetUserFolder();
        }

        private (string, string[])[] GetImportFilters()
        {
            // Import patterns carry a "*." prefix, while GetExportFilters passes bare extensions.
            return new[]
            {
                (_multiLanguageService.GetValue("transactions/filterCamt"), new[] { "*.xml", "*.zip" }),
                (_multiLanguageService.GetValue("documents/filterAll"), new[] { "*" })
            };
        }

        private IActionResult StatusWithPopup(string popupUrl)
        {
            var model = _statusService.GetStatusViewModel();
            // PopupUrl tells the client which popup to open after it shows the status.
            model.PopupUrl = popupUrl;
            return Ok(model);
        }

        private BankImportPreviewViewModel ExpiredImportPreview(string? popupId)
            => new()
            {
                PopupID = popupId,
                Expired = true,
                Error = _multiLanguageService.GetValue("transactions/importPreview/expired")
            };

        private BankImportPreviewViewModel? BuildImportPreviewViewModel(string? popupId, BankImportForm? form = null, bool applyRules = false)
        {
            var account = GetCurrentAccount();
            var preview = _bankStatementImportService.GetPreview();
            // Returns null instead of a model when the preview is missing, belongs to another
            // account or has no rows, so each caller picks the expired view.
            if (account == null || preview == null || preview.AccountID != account.ID || preview.Rows == null)
                return null;

            var rows = new List<BankImportPreviewRowViewModel>(preview.Rows.Count);

            for (var i = 0; i < preview.Rows.Count; i++)
            {
                var source = preview.Rows[i];
                // A row that matches an existing transaction, or one with the same date and
                // amount, starts unticked and marked as existing, so it is not imported twice by
                // default.
                var statementMatch = source.ExistingTransactionId.HasValue || source.MatchesDateAndAmount;
                var row = new BankImportPreviewRowViewModel
                {
                    Index = i,
                    Import = !statementMatch,
                    Date = source.Date,
                    Amount = source.Amount,
                    StatementName = source.StatementName,
                    Purpose = source.Purpose,
                    CategoryKind = "category",
                    IsExisting = statementMatch,
                    Payment = source.Amount < 0m ? (-source.Amount).ToString("0.00", CultureInfo.InvariantCulture) : string.Empty,
                    Deposit = source.Amount > 0m ? source.Amount.ToString("0.00", CultureInfo.InvariantCulture) : string.Empty
                };

                if (source.ExistingTransactionId.HasValue)
                {
                    ApplyExistingImportRow(row, source.ExistingTransactionId.Value);
                }

                // A row with no posted counterpart, on first display or when the posted list is
                // shorter, gets rules and a fresh suggestion snapshot. With applyRules, rules run
                // again around the user's edits. Otherwise the posted values are restored as they
                // were.
                var posted = form?.Rows != null && i < form.Rows.Count ? form.Rows[i] : null;
                if (posted == null)
                {
                    ApplyImportRulesToPreviewRow(row, preview.AccountID);
                    SuggestRecipient(row);
                    SuggestCategory(row);
                }
                else if (applyRules)
                {
                    ReapplyImportRulesToPreviewRow(row, posted, preview.AccountID);
                }
                else
                {
                    ApplyPostedImportRow(row, posted);
                }

                rows.Add(row);
            }

            var lookup = _dataService.GetCategoryRegisterLookup();
            var settings = _dataService.DocumentSettings;

            return new BankImportPreviewViewModel
            {
                PopupID = popupId,
                FileName = preview.FileName,
                RecipientRequired = settings.RecipientRequired,
                CategoryRequired = settings.MainCategoryRequired,
                RecipientNames = _dataService.GetPayeeLookupNames(),
                ExpenditureNames = lookup.ExpenditureNames,
                RevenueNames = lookup.RevenueNames,
                CategorySubLists = lookup.SubLists,
                TransferAccountNames = lookup.TransferAccountNames,
                ExpendituresCaption = _multiLanguageService.GetValue("transactions/categories/expenditures"),
                RevenuesCaption = _multiLanguageService.GetValue("transactions/categories/revenues"),
                SpecialCaption = _multiLanguageService.GetValue("transactions/categories/special"),
                SplitLabel = _multiLanguageService.GetValue("transactions/split"),
                TransferLabel = _multiLanguageService.GetValue("transactions/transfer"),
                Rows = rows
            };
        }

        private void ApplyExistingImportRow(BankImportPreviewRowViewModel row, int transactionId)
        {
            var existing = _dataService.GetTransaction(transactionId);
            // A matched transaction that no longer exists turns the row back into a normal
            // importable row.
            if (existing == null)
            {
                row.IsExisting = false;
                row.Import = true;
                return;
            }

            // Recipient, category and splits are copied from the stored transaction, so the
            // preview shows what is already booked.
            row.Recipient = _dataService.GetPayeeName(existing.PayeeID);
            var state = _dataService.GetRegisterCategoryEditState(existing);
            row.CategoryKind = state.Kind;
            row.Category = state.CategoryName;
            row.SubCategory = state.SubCategoryName;

            if (state.Splits == null || state.Splits.Count == 0)
                return;

            var splits = new List<EditSplitForm>(state.Splits.Count);
            foreach (var split in state.Splits)
            {
                splits.Add(new EditSplitForm
                {
                    ID = split.ID,
                    Category = split.CategoryName,
                    SubCategory = split.SubCategoryName,
                    Amount = split.Amount,
                    Purpose = split.Purpose
                });
            }

            row.Splits = splits;
        }

        private void ApplyPostedImportRow(BankImportPreviewRowViewModel row, BankImportRowForm posted)
        {
            row.Import = posted.Import;
            row.Recipient = posted.Recipient;
            row.Purpose = posted.Purpose;
            // Posted suggestions are restored too, so the next applyRules can still tell what the
            // user changed.
            row.SuggestedRecipient = posted.SuggestedRecipient;
            ApplyPostedCategory(row, posted);
        }

        private void ReapplyImportRulesToPreviewRow(BankImportPreviewRowViewModel row, BankImportRowForm posted, int accountId)
        {
            // A field counts as edited when it differs from the suggestion snapshot taken when
            // rules last ran.
            var recipientEdited = !SameText(posted.Recipient, posted.SuggestedRecipient);
            var categoryEdited = IsImportCategoryEdited(posted);

            row.Import = posted.Import;
            row.Purpose = posted.Purpose;
            // Edited values are copied in before the rules run, so the rules receive them as
            // input; unedited fields keep the values built from the preview or the existing
            // transaction.
            if (recipientEdited)
                row.Recipient = posted.Recipient;

            if (categoryEdited)
                ApplyPostedCategory(row, posted);

            ApplyImportRulesToPreviewRow(row, accountId);

            // Unedited fields get a new snapshot matching the new rule output. Edited fields keep
            // their old snapshot, so they still count as edited next time.
            if (recipientEdited)
                row.SuggestedRecipient = posted.SuggestedRecipient;
            else
                SuggestRecipient(row);

            if (!categoryEdited)
                SuggestCategory(row);
        }

        private void ApplyPostedCategory(BankImportPreviewRowViewModel row, BankImportRowForm posted)
        {
            // The posted kind is normalized together with the category name before it is stored on
            // the row.
            row.CategoryKind = Features.Data.TransferCategoryText.NormalizeKind(posted.CategoryKind, posted.Category, _multiLanguageService);
            row.Category = posted.Category;
            row.SubCategory = posted.SubCategory;
            row.Splits = posted.Splits;
            row.SuggestedCategoryKind = posted.SuggestedCategoryKind;
            row.SuggestedCategory = posted.SuggestedCategory;
            row.SuggestedSubCategory = posted.SuggestedSubCategory;
        }

        private bool IsImportCategoryEdited(BankImportRowForm posted)
        {
            var kind = TransferCategoryText.NormalizeKind(posted.CategoryKind, posted.Category, _multiLanguageService);
            // Split always counts as edited, and so does a kind that differs from the normalized
            // suggested kind.
            if (kind == "split" || kind != RegisterCategoryKind.Normalize(posted.SuggestedCategoryKind))
                return true;

            // For a plain category the name is compared with the suggestion. The subcategory is
            // compared for every kind that reaches the last step, so a changed subcategory alone
            // also counts as an edit.
            if (kind == "category" && !SameText(posted.Category, posted.SuggestedCategory))
                return true;

            return !SameText(posted.SubCategory, posted.SuggestedSubCategory);
        }

        private static void SuggestRecipient(BankImportPreviewRowViewModel row)
            => row.SuggestedRecipient = row.Recipient;

        private static void SuggestCategory(BankImportPreviewRowViewModel row)
        {
            row.SuggestedCategoryKind = row.CategoryKind;
            row.SuggestedCategory = row.Category;
            row.SuggestedSubCategory = row.SubCategory;
        }

        private static bool SameText(string? a, string? b)
            => string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);

        private void ApplyImportRulesToPreviewRow(BankImportPreviewRowViewModel row, int accountId)
        {
            // Rules may fill the main category only when the row is neither split nor a transfer;
            // a transfer result is always allowed.
            var mainCanUseCategory = row.CategoryKind != "split" && row.CategoryKind != "transfer";
            var fields = new ImportRuleFields
            {
                Purpose = row.Purpose,
                StatementName = row.StatementName,
                RecipientName = row.Recipient,
                CategoryName = row.Category,
                SubCategoryName = row.SubCategory,
                AllowCategory = mainCanUseCategory,
                AllowTransfer = true,
                AccountID = accountId
            };

            _dataService.ApplyImportRules(fields);

            // The recipient is always taken back from the rules. Category fields are taken back
            // only when categories were allowed, and a transfer result switches the row's kind.
            row.Recipient = fields.RecipientName;
            if (mainCanUseCategory)
            {
                if (fields.CategoryKind == "transfer")
                    row.CategoryKind = "transfer";

                row.Category = fields.CategoryName;
                row.SubCategory = fields.SubCategoryName;
            }

            if (row.Splits == null)
                return;

            foreach (var split in row.Splits)
            {
                // Each split goes through the rules separately with its own purpose and category
                // and the row's statement name, without recipient or account. Only its category
                // and subcategory are taken back.
                var splitFields = new ImportRuleFields
                {
                    Purpose = split.Purpose,
                    StatementName = row.StatementName,
                    CategoryName = split.Category,
                    SubCategoryName = split.SubCategory,
                    AllowCategory = true
                };

                _dataService.ApplyImportRules(splitFields);
                split.Category = splitFields.CategoryName;
                split.SubCategory = splitFields.SubCategoryName;
            }
        }

        private string ImportMessage(BankImportResult result, string fileName)
        {
            // Nothing added and nothing updated gives the "none" message with the file name.
            if (result.Added == 0 && result.Updated == 0)
                return _multiLanguageService.GetValue("transactions/importNone", fileName);

            var added = result.Added.ToString(CultureInfo.CurrentCulture);
            var updated = result.Updated.ToString(CultureInfo.CurrentCulture);

            // Counts are formatted in the current culture. Both counts give the combined message,
            // only updates give the update message, and otherwise the added-only message is used.
            if (result.Added > 0 && result.Updated > 0)
                return _multiLanguageService.GetValue("transactions/importedAndUpdated", added, updated, fileName);

            if (result.Updated > 0)
                return _multiLanguageService.GetValue("transactions/updated", updated, fileName);

            return _multiLanguageService.GetValue("transactions/imported", added, fileName);
        }

        private (string, string[])[] GetExportFilters(TransactionExportFormat format)
        {
            // Returns one filter for the chosen format followed by an all-files entry.
            var label = format == TransactionExportFormat.Xlsx
                ? _multiLanguageService.GetValue("transactions/filterXlsx")
                : _multiLanguageService.GetValue("transactions/filterCsv");
            var pattern = format == TransactionExportFormat.Xlsx ? "xlsx" : "csv";

            return new[]
            {
                (label, new[] { pattern }),
                (_multiLanguageService.GetValue("documents/filterAll"), new[] { "*" })
            };
        }
    }
}
