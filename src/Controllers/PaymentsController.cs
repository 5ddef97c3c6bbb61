/*
 * Lists the recurring transactions that fall due up to a chosen through-date, with a running
 * balance per account and a month calendar whose day links pick a new through-date. It also enters
 * checked due occurrences, and creates, edits and deletes recurring definitions. Index goes
 * through BuildViewModel, which first writes the requested through-date and calendar month into
 * user settings so later requests without query values reuse them. The Edit POST parses the amount
 * and recurrence code, hands a RecurringTransactionEdit to the data service, and on failure
 * rebuilds the edit view from the posted form. Changing actions queue status messages, refresh the
 * payments area and answer with the status view model.
 */
using System.Globalization;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    public class PaymentsController : Controller
    {
        private readonly IDataService _dataService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IMultiLanguageService _multiLanguageService;
        private readonly IStatusService _statusService;

        public PaymentsController
        (
            IDataService dataService,
            IUserSettingsService userSettingsService,
            IMultiLanguageService multiLanguageService,
            IStatusService statusService
        )
        {
            _dataService = dataService;
            _userSettingsService = userSettingsService;
            _multiLanguageService = multiLanguageService;
            _statusService = statusService;
        }

        /// <summary>
        /// Both query values are optional; whatever is missing is taken from the stored user
        /// settings by BuildViewModel and PersistRange.
        /// </summary>
        public IActionResult Index(DateTime? through, DateTime? month)
        {
            return PartialView(BuildViewModel(through, month));
        }

        // POST /payments/enter — enters the checked rows.
        [HttpPost]
        public IActionResult Enter(EnterPaymentsForm form)
        {
            // ParseKeys silently drops malformed keys, so a request whose keys are all malformed
            // gets the same warning as one with nothing checked.
            var keys = ParseKeys(form?.Keys);
            if (keys.Count == 0)
            {
                _statusService.AddMessage(MessageType.Warning,
                    _multiLanguageService.GetValue("payments/noneSelected"), 2, 5);
                return Ok(_statusService.GetStatusViewModel());
            }

            // The data service reports how many occurrences it entered. One gets its own message,
            // and more than one gets a message with the count in the current culture. Zero falls
            // back to the same warning as an empty selection.
            var entered = _dataService.EnterDueOccurrences(keys);
            if (entered == 1)
            {
                _statusService.AddMessage(MessageType.Success,
                    _multiLanguageService.GetValue("payments/enteredOne"), 2, 5);
            }
            else if (entered > 1)
            {
                _statusService.AddMessage(MessageType.Success,
                    _multiLanguageService.GetValue("payments/enteredMany", entered.ToString(CultureInfo.CurrentCulture)), 2, 5);
            }
            else
            {
                _statusService.AddMessage(MessageType.Warning,
                    _multiLanguageService.GetValue("payments/noneSelected"), 2, 5);
            }

            // The payments list is refreshed only when at least one occurrence was actually
            // entered.
            if (entered > 0)
            {
                _statusService.RefreshArea(Area.Payments);
            }

            return Ok(_statusService.GetStatusViewModel());
        }

        // GET /payments/edit?id=0|n
        public IActionResult Edit(string popupId, int? id)
        {
            // A missing id becomes 0, which builds a blank dialog for a new definition. A null
            // view model, meaning no open document or an unknown id, becomes a 404.
            var viewModel = BuildEditViewModel(popupId, id ?? 0, null);
            if (viewModel == null)
            {
                return NotFound();
            }

            return PartialView(viewModel);
        }

        // POST /payments/edit — ID 0 creates the recurring transaction definition;
        // a non-zero ID updates the existing one.
        [HttpPost]
        public IActionResult Edit(EditPaymentForm form)
        {
            form ??= new EditPaymentForm();
            // Whether either amount box was filled is kept apart from whether the text parsed.
            // Both flags and the parsed amount go to RegisterRowHelper.ToEdit.
            var hasAmount = !string.IsNullOrWhiteSpace(form.Payment) || !string.IsNullOrWhiteSpace(form.Deposit);
            var validAmount = MoneyText.TryParseRegisterAmount(form.Payment, form.Deposit, out var amount);

            // An unparseable recurrence code is rejected before the data service is called, with
            // the recurrence code field named as the invalid one.
            if (!Recurrence.TryParseCode(form.RecurrenceCode, out var frequency, out var frqInstCount))
            {
                return EditResult(form, "payments/validation/frequencyRequired", nameof(form.RecurrenceCode), null);
            }

            var edit = new RecurringTransactionEdit
            {
                AccountID = form.AccountID,
                Frequency = frequency,
                FrqInstCount = frqInstCount,
                Entry = RegisterRowHelper.ToEdit(form, amount, hasAmount, validAmount, _multiLanguageService)
            };

            // The create and update branches share these out variables, so both report failures
            // through EditResult the same way.
            string errorKey, field, confirmField;
            // An ID of zero or below creates a new definition; any positive ID updates that one.
            if (form.ID <= 0)
            {
                if (!_dataService.TryCreateRecurringTransaction(edit, out var created, out errorKey, out field, out confirmField))
                {
                    return EditResult(form, errorKey, field, confirmField);
                }

                // If no created entity comes back, the id is 0, and PaymentSaved then closes with
                // only the status instead of re-rendering.
                return PaymentSaved(form, created?.ID ?? 0);
            }

            if (!_dataService.TryUpdateRecurringTransaction(form.ID, edit, out errorKey, out field, out confirmField))
            {
                return EditResult(form, errorKey, field, confirmField);
            }

            return PaymentSaved(form, form.ID);
        }

        /// <summary>
        /// Queues the success message, refresh and change notice first. It then either closes the
        /// dialog, when the button asks for it or there is no usable id, or re-renders the edit
        /// view from stored data (no form) so the dialog shows what was saved. If the definition
        /// cannot be reloaded, it falls back to the status.
        /// </summary>
        private IActionResult PaymentSaved(EditPaymentForm form, int id)
        {
            _statusService.AddMessage(MessageType.Success,
                _multiLanguageService.GetValue("payments/saved"), 2, 5);
            _statusService.RefreshArea(Area.Payments);
            _statusService.NotifyChanged();

            if (PopupSave.Closes(form.Button) || id <= 0)
            {
                return Ok(_statusService.GetStatusViewModel());
            }

            var editModel = BuildEditViewModel(form.PopupID, id, null);
            if (editModel == null)
            {
                return Ok(_statusService.GetStatusViewModel());
            }

            return PartialView("Edit", editModel);
        }

        // The delete confirmation dialog.
        public IActionResult DeleteDialog(string popupId, int id)
        {
            // The existence check turns a stale id into a 404 instead of a dialog for something
            // that is gone.
            if (_dataService.GetRecurringTransaction(id) == null)
            {
                return NotFound();
            }

            return PartialView(new DeletePaymentDialogViewModel { PopupID = popupId, ID = id });
        }

        // POST /payments/delete
        [HttpPost]
        public IActionResult Delete(int id)
        {
            // The status view model is returned even when deletion fails; only then are no message
            // and no refresh queued.
            if (_dataService.DeleteRecurringTransaction(id))
            {
                _statusService.AddMessage(MessageType.Success,
                    _multiLanguageService.GetValue("payments/deleted"), 2, 5);
                _statusService.RefreshArea(Area.Payments);
            }

            return Ok(_statusService.GetStatusViewModel());
        }

        private IActionResult EditResult(EditPaymentForm form, string errorKey, string field, string confirmField)
        {
            // A confirm field means the data service wants the user to confirm something. It is
            // answered as a 400 JSON body and also in the X-Register-Confirm header, without
            // rebuilding the view.
            if (confirmField != null)
            {
                Response.Headers["X-Register-Confirm"] = confirmField;
                return new JsonResult(new { confirmField }) { StatusCode = StatusCodes.Status400BadRequest };
            }

            // Passing the form makes BuildEditViewModel prefer the posted values, so the user's
            // input survives the failed save.
            var viewModel = BuildEditViewModel(form.PopupID, form.ID, form);
            if (viewModel == null)
            {
                return NotFound();
            }

            // The localized error goes both into the dialog and into the status bar, and
            // InvalidField lets the view mark the offending input.
            if (!string.IsNullOrEmpty(errorKey))
            {
                viewModel.Error = _multiLanguageService.GetValue(errorKey);
                viewModel.InvalidField = field;
                _statusService.AddMessage(MessageType.Error, viewModel.Error, 2, 5);
            }

            return PartialView("Edit", viewModel);
        }

        private PaymentsViewModel BuildViewModel(DateTime? through, DateTime? month)
        {
            // Settings are written before they are read below, so this request's query values take
            // effect in the same response.
            PersistRange(through, month);

            var settings = _userSettingsService.UserSettings;
            var today = DateTime.Today;
            // The through-date is stripped of any time part, and the calendar month is snapped to
            // the first of its month, falling back to the through-date's month.
            var throughDate = settings.PaymentsThroughDate?.Date ?? Recurrence.DefaultThroughDate(today);
            var calendarMonth = FirstOfMonth(settings.PaymentsCalendarMonth ?? throughDate);

            var rows = new List<PaymentDueRow>();
            if (_dataService.HasDocument)
            {
                var occurrences = _dataService.GetDueOccurrences(throughDate);
                // Each account's running balance starts from its current balance and adds each
                // occurrence in the order returned. For example, a balance of 100 followed by
                // occurrences of -30 and -20 gives NewBalance 70, then 50. An account missing from
                // the dictionary starts from the default value, zero.
                var balances = _dataService.Accounts.ToDictionary(account => account.ID, account => account.Balance);
                // This cache looks up each recurring definition only once, even when it has
                // several occurrences in the range.
                var transactions = new Dictionary<int, Transaction>();
                foreach (var occurrence in occurrences)
                {
                    balances.TryGetValue(occurrence.AccountID, out var balance);
                    balance += occurrence.Amount;
                    balances[occurrence.AccountID] = balance;

                    if (!transactions.TryGetValue(occurrence.RecurringTransactionID, out var transaction))
                    {
                        transaction = _dataService.GetRecurringTransaction(occurrence.RecurringTransactionID);
                        transactions[occurrence.RecurringTransactionID] = transaction;
                    }

                    rows.Add(new PaymentDueRow
                    {
                        RecurringTransactionID = occurrence.RecurringTransactionID,
                        Date = occurrence.Date,
                        FrequencyLabel = FrequencyCaption(occurrence.Frequency, occurrence.FrqInstCount),
                        AccountID = occurrence.AccountID,
                        CategoryName = RegisterText.Category(transaction, _dataService, _multiLanguageService),
                        Purpose = RegisterText.Purpose(transaction),
                        AccountName = _dataService.GetAccountName(occurrence.AccountID),
                        Amount = occurrence.Amount,
                        NewBalance = balance
                    });
                }
            }

            return new PaymentsViewModel
            {
                Today = today,
                ThroughDate = throughDate,
                CalendarMonth = calendarMonth,
                HasDocument = _dataService.HasDocument,
                Calendar = BuildCalendar(calendarMonth, throughDate, today),
                Rows = rows
            };
        }

        // Saves both the user's preferred calendar month and the last good through-date,
        // so reopening the view restores exactly where they were.
        private void PersistRange(DateTime? through, DateTime? month)
        {
            var settings = _userSettingsService.UserSettings;
            var changed = false;

            // A default DateTime is treated as no value, the same as null.
            if (through.HasValue && through.Value != default)
            {
                settings.PaymentsThroughDate = through.Value.Date;
                changed = true;
            }
            else if (!settings.PaymentsThroughDate.HasValue)
            {
                // When no through-date was passed and none is stored yet, the default through-date
                // for today is stored.
                settings.PaymentsThroughDate = Recurrence.DefaultThroughDate(DateTime.Today);
                changed = true;
            }

            if (month.HasValue && month.Value != default)
            {
                settings.PaymentsCalendarMonth = FirstOfMonth(month.Value);
                changed = true;
            }
            else if (!settings.PaymentsCalendarMonth.HasValue)
            {
                // With no month given or stored, the calendar opens on the through-date's month; a
                // through-date on the 15th gives the 1st of that month.
                settings.PaymentsCalendarMonth = FirstOfMonth(settings.PaymentsThroughDate ?? DateTime.Today);
                changed = true;
            }

            // Settings are saved only when a value changed, so plain revisits with stored values
            // write nothing.
            if (changed)
            {
                _userSettingsService.Save();
            }
        }

        /// <summary>
        /// Builds a fixed-size grid of CalendarGrid.DayCount days from CalendarGrid.Start, flagging
        /// days outside the month, today and the through-date. Each day's link sets both the
        /// through-date and the month to that day, and PaymentsUrl snaps the month to the first.
        /// The previous and next links step the month by one and let Recurrence.ThroughDateForMonth
        /// pick the matching through-date.
        /// </summary>
        private PaymentsCalendarViewModel BuildCalendar(DateTime month, DateTime throughDate, DateTime today)
        {
            month = FirstOfMonth(month);
            var firstDay = CalendarGrid.FirstDayOfWeek;
            var weekdays = CalendarGrid.Weekdays();
            var gridStart = CalendarGrid.Start(month);

            var days = new List<PaymentsCalendarDay>(CalendarGrid.DayCount);
            for (var index = 0; index < CalendarGrid.DayCount; index++)
            {
                var date = gridStart.AddDays(index);
                days.Add(new PaymentsCalendarDay
                {
                    Date = date,
                    IsOtherMonth = date.Month != month.Month,
                    IsToday = date == today,
                    IsThrough = date == throughDate,
                    Url = PaymentsUrl(date, date)
                });
            }

            return new PaymentsCalendarViewModel
            {
                Month = month,
                ThroughDate = throughDate,
                Today = today,
                FirstDayOfWeek = firstDay,
                Weekdays = weekdays,
                Days = days,
                PreviousMonthUrl = PaymentsUrl(Recurrence.ThroughDateForMonth(throughDate, month.AddMonths(-1)), month.AddMonths(-1)),
                NextMonthUrl = PaymentsUrl(Recurrence.ThroughDateForMonth(throughDate, month.AddMonths(1)), month.AddMonths(1))
            };
        }

        private static string PaymentsUrl(DateTime through, DateTime month)
        {
            // The invariant yyyy-MM-dd format keeps the links culture-independent, and the month
            // part is always the first of its month.
            return "/payments?through=" + through.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) +
                   "&month=" + FirstOfMonth(month).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        private static DateTime FirstOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        private string FrequencyCaption(int? frequency, double? frqInstCount)
        {
            // A localized label is used when Recurrence knows a key for this frequency pair;
            // otherwise the raw recurrence code is shown.
            var labelKey = Recurrence.LabelKey(frequency, frqInstCount);
            if (!string.IsNullOrEmpty(labelKey))
            {
                return _multiLanguageService.GetValue(labelKey);
            }

            return Recurrence.Code(frequency, frqInstCount);
        }

        private PaymentEditViewModel BuildEditViewModel(string popupId, int id, EditPaymentForm form)
        {
            // Returns null when no document is open, or when a positive id names no recurring
            // definition. Callers turn null into a 404 or a plain status.
            if (!_dataService.HasDocument)
            {
                return null;
            }

            Transaction transaction = null;
            if (id > 0)
            {
                transaction = _dataService.GetRecurringTransaction(id);
                if (transaction == null)
                {
                    return null;
                }
            }

            var accounts = _dataService.Accounts;
            // The account is taken from the posted form, then the stored transaction, then the
            // user's current account. If that id is not among the accounts, the first account is
            // used, or 0 when there are none.
            var accountID = form?.AccountID ?? transaction?.AccountID ?? _userSettingsService.UserSettings.CurrentAccountID;
            if (accounts.All(account => account.ID != accountID))
            {
                accountID = accounts.FirstOrDefault()?.ID ?? 0;
            }

            var row = new TransactionRegisterRow
            {
                ID = id,
                Date = form?.Date ?? transaction?.Date ?? DateTime.Today,
                RecipientName = form?.Recipient ?? _dataService.GetPayeeName(transaction?.PayeeID),
                Purpose = form?.Purpose ?? transaction?.Purpose,
                Amount = transaction?.Amount ?? 0
            };
            // A posted amount replaces the stored one only when it parses; otherwise the stored
            // amount, or 0 for a new definition, stays.
            if (form != null && MoneyText.TryParseRegisterAmount(form.Payment, form.Deposit, out var amount))
            {
                row.Amount = amount;
            }

            ApplyLookupLists(row, transaction, accountID);

            // When a posted form is being re-rendered, its category fields and splits are set
            // after ApplyLookupLists, so the posted values win.
            if (form != null)
            {
                row.CategoryKind = TransferCategoryText.NormalizeKind(form.CategoryKind, form.Category, _multiLanguageService);
                row.CategoryName = form.Category;
                row.SubCategoryName = form.SubCategory;
                row.Splits = RegisterRowHelper.MapSplits(form.Splits);
            }

            return new PaymentEditViewModel
            {
                PopupID = popupId,
                ID = id,
                AccountID = accountID,
                Frequency = transaction?.Frequency ?? 3,
                FrqInstCount = transaction?.FrqInstCount,
                RecurrenceCode = string.IsNullOrWhiteSpace(form?.RecurrenceCode)
                    ? Recurrence.Code(transaction?.Frequency, transaction?.FrqInstCount)
                    : form.RecurrenceCode,
                Accounts = accounts,
                Row = row
            };
        }

        private void ApplyLookupLists(TransactionRegisterRow row, Transaction transaction, int accountID)
        {
            RegisterRowHelper.FillLookups(row, _dataService, _multiLanguageService, transaction, accountID);
            // The required flags come from the document's settings, not the user's.
            var settings = _dataService.DocumentSettings;
            row.RecipientRequired = settings.RecipientRequired;
            row.CategoryRequired = settings.MainCategoryRequired;
        }

        /// <summary>
        /// Each key has the form id:yyyy-MM-dd; for example, "7:" followed by a date in that format
        /// gives id 7 with that date. Blank keys, keys without a colon or starting with one,
        /// non-positive ids and other date formats are skipped. Duplicates are kept.
        /// </summary>
        private static List<RecurringOccurrenceKey> ParseKeys(IReadOnlyList<string> keys)
        {
            var parsed = new List<RecurringOccurrenceKey>();
            if (keys == null)
            {
                return parsed;
            }

            foreach (var key in keys)
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    continue;
                }

                // Only the first colon splits the key, so any later colon ends up in the date part
                // and makes it fail to parse.
                var separator = key.IndexOf(':');
                if (separator <= 0
                    || !int.TryParse(key[..separator], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
                    || id <= 0
                    || !DateTime.TryParseExact(key[(separator + 1)..], "yyyy-MM-dd",
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    continue;
                }

                parsed.Add(new RecurringOccurrenceKey(id, date));
            }

            return parsed;
        }
    }
}
