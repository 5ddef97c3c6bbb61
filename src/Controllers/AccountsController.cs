/*
 * Handles the account add, edit and delete popups. GET actions build an AccountEditViewModel
 * through BuildEditViewModel, which fills it from posted form values, a stored account or
 * new-account defaults, in that order of preference. The Edit POST converts the form with
 * ToAccountEdit and hands it to the data service to validate and save. On failure it re-renders
 * the form through EditResult with the posted values and a translated error. Successful saves and
 * deletes update the current account in user settings when needed, queue a status message, mark
 * the transactions area for refresh and return either the status view model or the re-rendered
 * form.
 */
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

// Account CRUD. Adding creates the new account and leaves the popup open in
// edit mode for it. Deleting one that is the current account switches to the
// first remaining account.
public class AccountsController : Controller
{
    private readonly IDataService _dataService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IStatusService _statusService;

    public AccountsController(IDataService dataService, IUserSettingsService userSettingsService, IMultiLanguageService multiLanguageService, IStatusService statusService)
    {
        _dataService = dataService;
        _userSettingsService = userSettingsService;
        _multiLanguageService = multiLanguageService;
        _statusService = statusService;
    }

    // GET /Accounts/Edit: add (id 0) or edit form.
    [HttpGet]
    public IActionResult Edit(string popupId, int? id)
    {
        // A missing id becomes 0, which BuildEditViewModel treats as a new account; a null model
        // means no document is open or the id names no stored account.
        var model = BuildEditViewModel(popupId, id ?? 0, form: null);
        if (model == null)
        {
            return NotFound();
        }

        return PartialView(model);
    }

    // POST /Accounts/Edit: save (add when ID 0, else edit). Stays in the popup -
    // adding re-renders the form in edit mode for the new account; only the
    // Save and Close button closes.
    [HttpPost]
    public IActionResult Edit(EditAccountForm form)
    {
        // A null bound form is replaced by an empty one, whose ID of 0 makes the save an add.
        form ??= new EditAccountForm();
        // Failure comes either from the data service rejecting the edit, with an error key and the
        // offending field, or from a null account; both re-render the form from the posted values.
        if (!_dataService.TrySaveAccount(ToAccountEdit(form), out var account, out var errorKey, out var field) || account == null)
        {
            return EditResult(form, errorKey, field);
        }

        // Whether this was an add is taken from the posted ID, not from the saved account, which
        // carries the newly assigned ID after an add.
        bool added = form.ID <= 0;
        if (added)
        {
            // The new account becomes the current account.
            _userSettingsService.UserSettings.CurrentAccountID = account.ID;
            _userSettingsService.Save();
        }

        // These status calls run for both add and edit; only the message key depends on which it
        // was.
        _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue(added ? "accounts/created" : "accounts/saved"), minShowDurationSeconds: 2, maxShowDurationSeconds: 5);
        _statusService.RefreshArea(Area.Transactions);
        _statusService.NotifyChanged();

        // A closing button returns the status view model instead of markup, so the popup receives
        // only the status update.
        if (PopupSave.Closes(form.Button))
        {
            return Ok(_statusService.GetStatusViewModel());
        }

        // The form is rebuilt from the stored account rather than from the post, so it shows the
        // saved values under the new ID; if the model can no longer be built, only the status is
        // returned.
        var model = BuildEditViewModel(form.PopupID, account.ID, form: null);
        return model == null ? Ok(_statusService.GetStatusViewModel()) : PartialView("Edit", model);
    }

    // GET /Accounts/DeleteDialog: confirmation dialog.
    [HttpGet]
    public IActionResult DeleteDialog(string popupId, int id)
    {
        var account = _dataService.GetAccount(id);
        if (account == null)
        {
            return NotFound();
        }

        return PartialView(new DeleteAccountDialogViewModel { PopupID = popupId, ID = account.ID, Name = account.Name ?? string.Empty });
    }

    // POST /Accounts/Delete: delete; if it was the current account, switch to
    // the first remaining.
    [HttpPost]
    public IActionResult Delete(int id)
    {
        // When the delete fails, nothing else changes and the status is still returned.
        if (_dataService.TryDeleteAccount(id))
        {
            if (_userSettingsService.UserSettings.CurrentAccountID == id)
            {
                // The fallback is the first account in the data service's enumeration order, or 0
                // when no account remains.
                int fallback = 0;
                foreach (var account in _dataService.Accounts)
                {
                    fallback = account.ID;
                    break;
                }

                _userSettingsService.UserSettings.CurrentAccountID = fallback;
                _userSettingsService.Save();
            }

            _statusService.AddMessage(MessageType.Success, _multiLanguageService.GetValue("accounts/deleted"), minShowDurationSeconds: 2, maxShowDurationSeconds: 5);
            _statusService.RefreshArea(Area.Transactions);
            _statusService.NotifyChanged();
        }

        return Ok(_statusService.GetStatusViewModel());
    }

    /// <summary>
    /// Builds the form from the posted values so the user's input is kept. With an error key, the
    /// translated text is shown both inline, with the invalid field marked, and as a status
    /// message; with no key, the form is re-rendered without an error.
    /// </summary>
    private IActionResult EditResult(EditAccountForm form, string? errorKey, string? field)
    {
        var model = BuildEditViewModel(form.PopupID, form.ID, form);
        if (model == null)
        {
            return NotFound();
        }

        if (!string.IsNullOrEmpty(errorKey))
        {
            model.Error = _multiLanguageService.GetValue(errorKey);
            model.InvalidField = field;
            _statusService.AddMessage(MessageType.Error, model.Error, minShowDurationSeconds: 2, maxShowDurationSeconds: 5);
        }

        return PartialView("Edit", model);
    }

    /// <summary>
    /// Returns null when no document is open or when a positive id has no stored account. Posted
    /// form values win over the stored account. For a new account with no form, the open date is
    /// today and the currency is copied from the current account, if that account exists.
    /// </summary>
    private AccountEditViewModel? BuildEditViewModel(string popupId, int id, EditAccountForm? form)
    {
        if (!_dataService.HasDocument)
        {
            return null;
        }

        Account? account = null;
        if (id > 0)
        {
            account = _dataService.GetAccount(id);
            if (account == null)
            {
                return null;
            }
        }

        var model = new AccountEditViewModel
        {
            PopupID = popupId,
            ID = id,
            Currencies = _dataService.Currencies,
        };

        if (form != null)
        {
            ApplyForm(model, form);
        }
        else if (account != null)
        {
            model.Name = account.Name;
            model.Alias = account.Alias;
            model.AccountNumber = account.AccountNumber;
            model.Comment = account.Comment;
            model.CurrencyID = account.CurrencyID;
            model.OpenDate = account.OpenDate;
            model.InitialAmount = account.InitialAmount;
            model.LimitAmount = account.LimitAmount;
            model.IsFavorite = account.IsFavorite;
            model.IsClosed = account.IsClosed;
            model.CloseDate = account.CloseDate;
        }
        else
        {
            model.OpenDate = DateTime.Today;
            var current = _dataService.GetAccount(_userSettingsService.UserSettings.CurrentAccountID);
            if (current != null)
            {
                model.CurrencyID = current.CurrencyID;
            }
        }

        return model;
    }

    /// <summary>
    /// Copies posted values onto a freshly built model so a rejected form can be shown again as the
    /// user typed it.
    /// </summary>
    private static void ApplyForm(AccountEditViewModel model, EditAccountForm form)
    {
        model.Name = form.Name;
        model.Alias = form.Alias;
        model.AccountNumber = form.AccountNumber;
        model.Comment = form.Comment;
        model.CurrencyID = form.CurrencyID;
        model.OpenDate = form.OpenDate;
        // The amount fields echo back only when parseable.
        if (MoneyText.TryParse(form.InitialAmount, out var initial))
        {
            model.InitialAmount = initial;
        }
        // A blank limit clears the model's limit, and an unparseable one keeps the value the new
        // model started with. Unlike ToAccountEdit, the sign is kept here, so "-500" is echoed as
        // -500.
        if (string.IsNullOrWhiteSpace(form.LimitAmount))
        {
            model.LimitAmount = null;
        }
        else if (MoneyText.TryParse(form.LimitAmount, out var limit))
        {
            model.LimitAmount = limit;
        }
        model.IsFavorite = form.IsFavorite;
        model.IsClosed = form.IsClosed;
        model.CloseDate = form.CloseDate;
    }

    /// <summary>
    /// Turns the text amounts into decimals, plus flags that tell the data service whether each
    /// value was given and whether it parsed. For example, a new account (ID 0) with a blank
    /// initial amount yields InitialAmount 0, specified and valid; the same blank on ID 5 yields
    /// not specified; and a limit of "-250" becomes 250.
    /// </summary>
    private static AccountEdit ToAccountEdit(EditAccountForm form)
    {
        // Only a present value is parsed; an empty amount means "not given",
        // not an error.
        bool initialGiven = !string.IsNullOrWhiteSpace(form.InitialAmount);
        // A blank amount counts as valid even though parsing it fails.
        bool initialValid = MoneyText.TryParse(form.InitialAmount, out var initialAmount) || !initialGiven;
        // The limit is always reported as specified, so a blank limit field is passed as a null
        // limit rather than as an absent one.
        bool limitSpecified = true;
        bool limitValid = true;
        decimal? limitAmount = null;
        if (!string.IsNullOrWhiteSpace(form.LimitAmount))
        {
            // A negative limit is a valid input; it is stored as its absolute value.
            if (MoneyText.TryParse(form.LimitAmount, out var limit))
            {
                limitAmount = Math.Abs(limit);
            }
            else
            {
                limitValid = false;
            }
        }

        return new AccountEdit
        {
            ID = form.ID,
            Name = form.Name,
            Alias = form.Alias,
            AccountNumber = form.AccountNumber,
            Comment = form.Comment,
            CurrencyID = form.CurrencyID,
            OpenDate = form.OpenDate,
            InitialAmount = initialGiven ? initialAmount : 0m,
            InitialAmountSpecified = initialGiven || form.ID <= 0,
            InitialAmountValid = initialValid,
            LimitAmount = limitAmount,
            LimitAmountSpecified = limitSpecified,
            LimitAmountValid = limitValid,
            IsFavorite = form.IsFavorite,
            IsClosed = form.IsClosed,
            CloseDate = form.CloseDate,
        };
    }
}
