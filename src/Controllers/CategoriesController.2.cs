using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    /// <summary>
    /// Serves the category list and its inline row, delete and move dialogs as partial views; every
    /// failure reply carries the status view model, so the page can show localized messages.
    /// </summary>
    public class CategoriesController : Controller
    {
        private readonly LorsaLio.LocalMoney.Features.Data.IDataService _dataService;
        private readonly LorsaLio.LocalMoney.Features.MultiLanguage.IMultiLanguageService _multiLanguageService;
        private readonly LorsaLio.LocalMoney.Features.Status.IStatusService _statusService;

        public CategoriesController(
            LorsaLio.LocalMoney.Features.Data.IDataService dataService,
            LorsaLio.LocalMoney.Features.MultiLanguage.IMultiLanguageService multiLanguageService,
            LorsaLio.LocalMoney.Features.Status.IStatusService statusService)
        {
            _dataService = dataService;
            _multiLanguageService = multiLanguageService;
            _statusService = statusService;
        }

        // GET: Categories
        public IActionResult Index()
        {
            var model = BuildViewModel();
            return PartialView(model);
        }

        // GET: Categories/EditRow?id=...
        public IActionResult EditRow(
            int id,
            bool isSub,
            bool isRevenue,
            int? parentCategoryID,
            int? templateCategoryID)
        {
            // An id of zero means a new row, so no lookup is made; the row is built from the query
            // values, which are echoed back when the form is saved.
            if (id == 0)
            {
                return PartialView("EditRow", new CategoryRowViewModel
                {
                    ID = 0,
                    IsSub = isSub,
                    IsRevenue = isRevenue,
                    ParentCategoryID = parentCategoryID,
                    TemplateCategoryID = templateCategoryID
                });
            }

            var model = GetRow(id);
            // GetRow returns null when no document is open, so an edit request without a document
            // also yields 404.
            if (model == null) return NotFound();
            return PartialView("EditRow", model);
        }

        // GET: Categories/Row?id=...
        public IActionResult Row(int id)
        {
            var model = GetRow(id);
            if (model == null) return NotFound();
            return PartialView("Row", model);
        }

        // POST: Categories/Save
        [HttpPost]
        public IActionResult Save(EditCategoryForm form)
        {
            // A missing form is treated as empty input, so the save check in the data service
            // reports the error rather than the binder.
            if (form == null)
            {
                form = new EditCategoryForm();
            }

            var request = new CategoryEdit
            {
                ID = form.ID,
                Name = form.Name,
                IsSub = form.IsSub,
                IsRevenue = form.IsRevenue,
                ParentCategoryID = form.ParentCategoryID,
                TemplateCategoryID = form.TemplateCategoryID
            };

            LorsaLio.LocalMoney.Features.Data.Entities.Category category;
            string errorKey;
            string errorField;
            // A successful save that still yields no category is handled like a failure; with no
            // error key the reply is 404 rather than a validation message.
            if (!_dataService.TrySaveCategory(request, out category, out errorKey, out errorField) || category == null)
            {
                if (!string.IsNullOrEmpty(errorKey)) return CategoryInvalid(errorKey, errorField);
                return NotFound();
            }

            // Re-reads the saved row from the list, so the reply shows the stored name and flags,
            // including a newly assigned ID.
            return Row(category.ID);
        }

        // GET: Categories/DeleteDialog?popupId=...&id=...
        [HttpGet]
        public IActionResult DeleteDialog(string popupId, int id)
        {
            var category = _dataService.GetCategory(id);
            if (category == null) return NotFound();

            var row = GetRow(id);
            if (row == null) return NotFound();

            // Reassignment targets are every real category except the one being deleted; headers
            // are skipped because they are not categories.
            var categoryChoices = new List<CategoryChoiceViewModel>();
            foreach (var listRow in _dataService.GetCategoryListRows())
            {
                if (listRow.IsHeader) continue;
                if (listRow.ID == id) continue;
                categoryChoices.Add(new CategoryChoiceViewModel
                {
                    ID = listRow.ID,
                    Name = listRow.Name,
                    IsSub = listRow.IsSub
                });
            }

            // The usage and import-rule counts let the dialog warn how much will be reassigned
            // before the delete is confirmed.
            var model = new DeleteCategoryDialogViewModel
            {
                PopupID = popupId,
                ID = category.ID,
                Name = row.Name ?? string.Empty,
                LinkedCount = _dataService.CountCategoryUsages(category.ID),
                LinkedRuleCount = _dataService.CountCategoryImportRules(category.ID),
                Categories = categoryChoices
            };

            return PartialView(model);
        }

        // POST: Categories/Delete
        [HttpPost]
        public IActionResult Delete(DeleteCategoryForm form)
        {
            if (form == null)
            {
                form = new DeleteCategoryForm();
            }

            string errorKey;
            // An error key means a rule was broken and is shown as a message; without one the
            // category was not found.
            if (!_dataService.TryDeleteCategory(form.ID, form.MoveToCategoryID, out errorKey))
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    _statusService.AddMessage(
                        MessageType.Error,
                        _multiLanguageService.GetValue(errorKey),
                        2,
                        5);
                    return this.BadRequest(_statusService.GetStatusViewModel());
                }
                return NotFound();
            }

            _statusService.AddMessage(
                MessageType.Success,
                _multiLanguageService.GetValue("categories/deleted"),
                2,
                5);
            // After a change the category area is refreshed and listeners are notified, so other
            // views pick up the change.
            _statusService.RefreshArea(Area.Categories);
            _statusService.NotifyChanged();

            return this.Ok(_statusService.GetStatusViewModel());
        }

        // GET: Categories/MoveDialog?popupId=...&id=...
        [HttpGet]
        public IActionResult MoveDialog(string popupId, int id)
        {
            var row = GetRow(id);
            // Only sub-categories can be moved, so a top-level id is answered with 404 just like
            // an unknown one.
            if (row == null || !row.IsSub) return NotFound();

            // New parents must be top-level categories other than the current parent, since moving
            // to the same parent changes nothing.
            var parentChoices = new List<CategoryChoiceViewModel>();
            foreach (var listRow in _dataService.GetCategoryListRows())
            {
                if (listRow.IsHeader) continue;
                if (listRow.IsSub) continue;
                if (listRow.ID == row.ParentCategoryID) continue;
                parentChoices.Add(new CategoryChoiceViewModel
                {
                    ID = listRow.ID,
                    Name = listRow.Name,
                });
            }

            var model = new MoveCategoryDialogViewModel
            {
                PopupID = popupId,
                ID = row.ID,
                Name = row.Name ?? string.Empty,
                LinkedCount = _dataService.CountCategoryUsages(row.ID),
                Parents = parentChoices
            };

            return PartialView(model);
        }

        // POST: Categories/Move
        [HttpPost]
        public IActionResult Move(MoveCategoryForm form)
        {
            if (form == null)
            {
                form = new MoveCategoryForm();
            }

            string errorKey;
            if (!_dataService.TryMoveCategory(
                form.ID,
                form.ParentCategoryID,
                out errorKey))
            {
                if (!string.IsNullOrEmpty(errorKey))
                {
                    _statusService.AddMessage(
                        MessageType.Error,
                        _multiLanguageService.GetValue(errorKey),
                        2,
                        5);
                    return this.BadRequest(_statusService.GetStatusViewModel());
                }
                return NotFound();
            }

            _statusService.AddMessage(
                MessageType.Success,
                _multiLanguageService.GetValue("categories/moved"),
                2,
                5);
            _statusService.RefreshArea(Area.Categories);
            _statusService.NotifyChanged();

            return this.Ok(_statusService.GetStatusViewModel());
        }

        /// <summary>
        /// With no document open the list stays empty, while HasDocument still tells the view which
        /// state to show.
        /// </summary>
        private CategoriesViewModel BuildViewModel()
        {
            var rows = new List<CategoryRowViewModel>();

            if (_dataService.HasDocument)
            {
                foreach (var row in _dataService.GetCategoryListRows())
                {
                    rows.Add(ToRow(row));
                }
            }

            return new CategoriesViewModel
            {
                HasDocument = _dataService.HasDocument,
                Rows = rows
            };
        }

        /// <summary>
        /// Searches the flat list rather than loading one entity, so the row has the same fields
        /// (such as HasChildren) as in the full list.
        /// </summary>
        private CategoryRowViewModel GetRow(int id)
        {
            if (!_dataService.HasDocument || id == 0) return null;

            var rows = _dataService.GetCategoryListRows();
            foreach (var row in rows)
            {
                if (row.IsHeader) continue;
                if (row.ID != id) continue;
                return ToRow(row);
            }
            return null;
        }

        private static CategoryRowViewModel ToRow(CategoryListRow row)
        {
            return new CategoryRowViewModel
            {
                ID = row.ID,
                Name = row.Name,
                IsHeader = row.IsHeader,
                IsSub = row.IsSub,
                IsRevenue = row.IsRevenue,
                ParentCategoryID = row.ParentCategoryID,
                HasChildren = row.HasChildren,
            };
        }

        /// <summary>
        /// The X-Row-Invalid headers let the client keep the row in edit mode and, when a field is
        /// named, mark that input.
        /// </summary>
        private IActionResult CategoryInvalid(string errorKey, string field)
        {
            _statusService.AddMessage(
                MessageType.Error,
                _multiLanguageService.GetValue(errorKey),
                2,
                5);
            this.Response.Headers["X-Row-Invalid"] = "1";
            if (!string.IsNullOrEmpty(field))
            {
                this.Response.Headers["X-Row-Invalid-Field"] = field;
            }
            return this.BadRequest(_statusService.GetStatusViewModel());
        }
    }
}
