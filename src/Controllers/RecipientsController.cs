/*
 * Manages payees as a recipient list with inline-editable rows. EditRow and Row render one row in
 * edit or read-only mode. Save passes the posted fields to the data service and answers with the
 * read-only row on success, or a 400 with header markers on a validation failure. The delete
 * dialog shows how often a payee is used and in how many import rules, and offers the other named
 * payees as a move target; Delete passes that choice to the data service. Row lookups give 404
 * when no document is open or the id is unknown.
 */
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    public class RecipientsController : Controller
    {
        private readonly IDataService _dataService;
        private readonly IMultiLanguageService _multiLanguageService;
        private readonly IStatusService _statusService;

        public RecipientsController(
            IDataService dataService,
            IMultiLanguageService multiLanguageService,
            IStatusService statusService)
        {
            _dataService = dataService;
            _multiLanguageService = multiLanguageService;
            _statusService = statusService;
        }

        public IActionResult Index()
        {
            return PartialView(BuildViewModel());
        }

        // An inline editable row. ID 0 is the blank row, which saves as a new recipient.
        public IActionResult EditRow(int id)
        {
            // GetRow is null when no document is open or the payee does not exist; both cases
            // become a 404.
            var viewModel = GetRow(id);
            if (viewModel == null)
            {
                return NotFound();
            }

            return PartialView("EditRow", viewModel);
        }

        // The read-only row, also returned after a successful save.
        public IActionResult Row(int id)
        {
            var viewModel = GetRow(id);
            if (viewModel == null)
            {
                return NotFound();
            }

            return PartialView("Row", viewModel);
        }

        // Saves the row; a validation error is reported with the invalid field.
        [HttpPost]
        public IActionResult Save(EditRecipientForm form)
        {
            // A null form is treated as an empty one, so the data service always gets a PayeeEdit
            // to validate.
            form ??= new EditRecipientForm();
            var result = _dataService.TrySavePayee(new PayeeEdit
            {
                ID = form.ID,
                Name = form.Name,
                Alias = form.Alias,
                AccountNumber = form.AccountNumber,
                BankName = form.BankName,
                Comment = form.Comment,
                IsHidden = form.IsHidden
            }, out var payee, out var errorKey, out var field);

            // A failure that carries an error key is a validation error. A failure without one, or
            // a success with no payee, becomes a 404.
            if (!result || payee == null)
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    return RecipientInvalid(errorKey, field);
                }

                return NotFound();
            }

            // On success the row is read back through Row, so the client receives read-only markup
            // with the stored values, including the new ID of a created recipient.
            return Row(payee.ID);
        }

        [HttpGet]
        public IActionResult DeleteDialog(string popupId, int id)
        {
            var current = _dataService.GetPayee(id);
            if (current == null)
            {
                return NotFound();
            }

            var recipients = new List<RecipientChoiceViewModel>();
            foreach (var payee in _dataService.GetPayees())
            {
                // The payee being deleted is left out of the move targets, as are payees whose
                // display name is empty.
                if (payee.ID == id)
                {
                    continue;
                }

                var name = _dataService.GetPayeeName(payee.ID);
                if (!string.IsNullOrEmpty(name))
                {
                    recipients.Add(new RecipientChoiceViewModel { ID = payee.ID, Name = name });
                }
            }

            return PartialView(new DeleteRecipientDialogViewModel
            {
                PopupID = popupId,
                ID = current.ID,
                Name = _dataService.GetPayeeName(current.ID) ?? string.Empty,
                LinkedCount = _dataService.CountPayeeUsages(current.ID),
                LinkedRuleCount = _dataService.CountPayeeImportRules(current.ID),
                Recipients = recipients
            });
        }

        [HttpPost]
        public IActionResult Delete(DeleteRecipientForm form)
        {
            form ??= new DeleteRecipientForm();
            // MoveToPayeeID is passed through unchanged. Messages, refresh and change notice
            // happen only on success, while the status is returned either way.
            if (_dataService.TryDeletePayee(form.ID, form.MoveToPayeeID))
            {
                _statusService.AddMessage(MessageType.Success,
                    _multiLanguageService.GetValue("recipients/deleted"), 2, 5);
                _statusService.RefreshArea(Area.Recipients);
                _statusService.NotifyChanged();
            }

            return Ok(_statusService.GetStatusViewModel());
        }

        private RecipientsViewModel BuildViewModel()
        {
            var rows = new List<RecipientRowViewModel>();
            if (_dataService.HasDocument)
            {
                foreach (var payee in _dataService.GetPayees())
                {
                    rows.Add(ToRow(payee));
                }
            }

            return new RecipientsViewModel
            {
                HasDocument = _dataService.HasDocument,
                Rows = rows
            };
        }

        private RecipientRowViewModel GetRow(int id)
        {
            if (!_dataService.HasDocument)
            {
                return null;
            }

            // The new-row id yields a blank row without any data lookup, but an open document is
            // still required.
            if (id == RecipientRowViewModel.NewId)
            {
                return new RecipientRowViewModel { ID = RecipientRowViewModel.NewId };
            }

            var payee = _dataService.GetPayee(id);
            if (payee == null)
            {
                return null;
            }

            return ToRow(payee);
        }

        private RecipientRowViewModel ToRow(Features.Data.Entities.Payee payee)
        {
            return new RecipientRowViewModel
            {
                ID = payee.ID,
                Name = string.IsNullOrWhiteSpace(payee.FullName) ? payee.Alias : payee.FullName,
                Alias = payee.Alias,
                AccountNumber = payee.AccountNumber,
                BankName = payee.BankName,
                Comment = payee.Comment,
                IsHidden = payee.IsHidden
            };
        }

        private IActionResult RecipientInvalid(string errorKey, string field)
        {
            _statusService.AddMessage(MessageType.Error, _multiLanguageService.GetValue(errorKey), 2, 5);
            // X-Row-Invalid marks the failure for the client. The field header is added only when
            // the data service named a field, and the 400 body is the status view model that
            // carries the error message.
            Response.Headers["X-Row-Invalid"] = "1";
            if (!string.IsNullOrEmpty(field))
            {
                Response.Headers["X-Row-Invalid-Field"] = field;
            }

            return BadRequest(_statusService.GetStatusViewModel());
        }
    }
}
