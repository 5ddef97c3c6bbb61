/*
 * Serves the categories table and its dialogs as partial views, backed by IDataService. Display
 * and edit rows are found by scanning GetCategoryListRows for a non-header row with the requested
 * ID, which finds nothing while no document is open. Each change (save, create, delete, move)
 * calls a Try method on the data service. A failure with a non-empty error key becomes a
 * translated error status in a BadRequest, and a failure without a key becomes NotFound.
 * Successful deletes and moves add a success message, request a refresh of the Categories area and
 * signal a change before returning the status model.
 */
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class CategoriesController(IDataService dataService, IMultiLanguageService multiLanguageService, IStatusService statusService)
    : Controller
{
    private readonly IDataService _dataService = dataService;
    private readonly IMultiLanguageService _multiLanguageService = multiLanguageService;
    private readonly IStatusService _statusService = statusService;

    public IActionResult Index()
    {
        return PartialView(BuildViewModel());
    }

    /// <summary>
    /// Returns the inline editor for one row. isSub, isRevenue and the parent and template IDs are
    /// used only when id is 0; a stored row takes its values from the category list.
    /// </summary>
    public IActionResult EditRow(int id, bool isSub, bool isRevenue, int? parentCategoryID, int? templateCategoryID)
    {
        // New row: a blank template, not a stored category.
        if (id == 0)
            return PartialView("EditRow", new CategoryRowViewModel
            {
                ID = 0,
                IsSub = isSub,
                IsRevenue = isRevenue,
                ParentCategoryID = parentCategoryID,
                TemplateCategoryID = templateCategoryID
            });

        // A nonzero id that matches no non-header row yields 404, and so does any id while no
        // document is open.
        var viewModel = GetRow(id);
        if (viewModel == null)
            return NotFound();
        return PartialView("EditRow", viewModel);
    }

    public IActionResult Row(int id)
    {
        var viewModel = GetRow(id);
        if (viewModel == null)
            return NotFound();
        return PartialView("Row", viewModel);
    }

    [HttpPost]
    public IActionResult Save(EditCategoryForm form)
    {
        // A null form is replaced by an empty one so the mapping below never dereferences null,
        // and the data service then judges those default values.
        if (form == null)
            form = new EditCategoryForm();

        var edit = new CategoryEdit
        {
            ID = form.ID,
            Name = form.Name,
            IsSub = form.IsSub,
            IsRevenue = form.IsRevenue,
            ParentCategoryID = form.ParentCategoryID,
            TemplateCategoryID = form.TemplateCategoryID
        };
        // A true result with a null category is handled like a failure. Only a non-empty error key
        // is reported as a validation problem, with the offending field name if one is given.
        if (!_dataService.TrySaveCategory(edit, out var category, out var errorKey, out var field)
            || category == null)
        {
            if (!string.IsNullOrEmpty(errorKey))
                return CategoryInvalid(errorKey, field);
            return NotFound();
        }

        // The response is rebuilt from the list rows through Row, so it shows the row as stored;
        // if the saved ID is not found there, the client gets 404.
        return Row(category.ID);
    }

    // Asks whether to add a category that is not in the document yet.
    [HttpGet]
    public IActionResult ConfirmNewDialog(string popupId, string name, string parent)
    {
        // A null name becomes an empty string, while a null parent stays null.
        return PartialView(new ConfirmNewCategoryDialogViewModel
        {
            PopupID = popupId,
            Name = name?.Trim() ?? string.Empty,
            ParentName = parent?.Trim()
        });
    }

    // Creates the missing category right away, so the save that follows (or whatever else
    // the value gets used for) sees a stored category.
    [HttpPost]
    public IActionResult CreateFromEntry(CreateCategoryFromEntryForm form)
    {
        if (form == null)
            form = new CreateCategoryFromEntryForm();

        // Blank parents collapse to null and others are trimmed: "  " gives null and " Food "
        // gives "Food". The name itself is passed on untrimmed.
        var parentName = string.IsNullOrWhiteSpace(form.ParentName) ? null : form.ParentName.Trim();
        if (!_dataService.TryCreateRegisterCategory(form.Name, parentName, form.IsRevenue,
                out var canonicalName, out var errorKey))
        {
            if (!string.IsNullOrEmpty(errorKey))
            {
                _statusService.AddMessage(MessageType.Error,
                    _multiLanguageService.GetValue(errorKey), 2, 5);
                return BadRequest(_statusService.GetStatusViewModel());
            }
            return NotFound();
        }

        // The reply carries canonicalName from the data service rather than the submitted name,
        // together with the cleaned parent name.
        return Ok(new CreatedCategoryViewModel
        {
            Name = canonicalName,
            ParentName = parentName,
            IsRevenue = form.IsRevenue
        });
    }

    [HttpGet]
    public IActionResult DeleteDialog(string popupId, int id)
    {
        // Both the stored category and its list row are required: the row supplies the display
        // name, and the category supplies the ID used for the usage and import-rule counts.
        var category = _dataService.GetCategory(id);
        if (category == null)
            return NotFound();
        var row = GetRow(id);
        if (row == null)
            return NotFound();

        // Flat, non-header rows: selectable move targets.
        var targets = new List<CategoryChoiceViewModel>();
        foreach (var candidate in _dataService.GetCategoryListRows())
        {
            // Header rows and the category being deleted are left out, so it is never offered as
            // its own move target.
            if (candidate.IsHeader || candidate.ID == id)
                continue;
            targets.Add(new CategoryChoiceViewModel
            {
                ID = candidate.ID,
                Name = candidate.Name,
                IsSub = candidate.IsSub
            });
        }

        return PartialView(new DeleteCategoryDialogViewModel
        {
            PopupID = popupId,
            ID = category.ID,
            Name = row.Name ?? string.Empty,
            LinkedCount = _dataService.CountCategoryUsages(category.ID),
            LinkedRuleCount = _dataService.CountCategoryImportRules(category.ID),
            Categories = targets
        });
    }

    [HttpPost]
    public IActionResult Delete(DeleteCategoryForm form)
    {
        if (form == null)
            form = new DeleteCategoryForm();

        // MoveToCategoryID is passed on as submitted, and the data service decides whether it is
        // required or valid.
        if (!_dataService.TryDeleteCategory(form.ID, form.MoveToCategoryID, out var errorKey))
        {
            if (!string.IsNullOrEmpty(errorKey))
            {
                _statusService.AddMessage(MessageType.Error,
                    _multiLanguageService.GetValue(errorKey), 2, 5);
                return BadRequest(_statusService.GetStatusViewModel());
            }
            return NotFound();
        }

        // GetStatusViewModel is called only after the success message, the area refresh and the
        // change notice have been registered.
        _statusService.AddMessage(MessageType.Success,
            _multiLanguageService.GetValue("categories/deleted"), 2, 5);
        _statusService.RefreshArea(Area.Categories);
        _statusService.NotifyChanged();
        return Ok(_statusService.GetStatusViewModel());
    }

    [HttpGet]
    public IActionResult MoveDialog(string popupId, int id)
    {
        // Only a subcategory can be moved, and only under a top-level category.
        var row = GetRow(id);
        if (row == null || !row.IsSub)
            return NotFound();

        var parents = new List<CategoryChoiceViewModel>();
        foreach (var candidate in _dataService.GetCategoryListRows())
        {
            if (candidate.IsHeader || candidate.IsSub)
                continue;
            // The current parent is skipped, so every offered target differs from where the
            // subcategory already sits.
            if (candidate.ID == row.ParentCategoryID)
                continue;
            parents.Add(new CategoryChoiceViewModel
            {
                ID = candidate.ID,
                Name = candidate.Name
            });
        }

        return PartialView(new MoveCategoryDialogViewModel
        {
            PopupID = popupId,
            ID = row.ID,
            Name = row.Name ?? string.Empty,
            LinkedCount = _dataService.CountCategoryUsages(row.ID),
            Parents = parents
        });
    }

    [HttpPost]
    public IActionResult Move(MoveCategoryForm form)
    {
        if (form == null)
            form = new MoveCategoryForm();

        // The new parent is validated in the data service; this method only maps the result onto
        // the response.
        if (!_dataService.TryMoveCategory(form.ID, form.ParentCategoryID, out var errorKey))
        {
            if (!string.IsNullOrEmpty(errorKey))
            {
                _statusService.AddMessage(MessageType.Error,
                    _multiLanguageService.GetValue(errorKey), 2, 5);
                return BadRequest(_statusService.GetStatusViewModel());
            }
            return NotFound();
        }

        _statusService.AddMessage(MessageType.Success,
            _multiLanguageService.GetValue("categories/moved"), 2, 5);
        _statusService.RefreshArea(Area.Categories);
        _statusService.NotifyChanged();
        return Ok(_statusService.GetStatusViewModel());
    }

    // The category list as table rows.
    private CategoriesViewModel BuildViewModel()
    {
        var viewModel = new CategoriesViewModel
        {
            HasDocument = _dataService.HasDocument,
            Rows = new List<CategoryRowViewModel>()
        };
        // Without a document the model still reports HasDocument as false, with an empty, non-null
        // Rows list.
        if (!_dataService.HasDocument)
            return viewModel;

        foreach (var row in _dataService.GetCategoryListRows())
            viewModel.Rows.Add(ToRow(row));

        return viewModel;
    }

    private CategoryRowViewModel GetRow(int id)
    {
        // ID 0 is the blank new-row value in EditRow, so it is rejected here without scanning the
        // list.
        if (!_dataService.HasDocument || id == 0)
            return null;

        foreach (var row in _dataService.GetCategoryListRows())
        {
            // Header rows are skipped even when their ID matches.
            if (!row.IsHeader && row.ID == id)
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
            HasChildren = row.HasChildren
        };
    }

    // A validation failure on a row save: the row's inputs are still in the DOM, so no row
    // is returned - an error status plus a BadRequest keep the edit open for a correction.
    private IActionResult CategoryInvalid(string errorKey, string field)
    {
        _statusService.AddMessage(MessageType.Error,
            _multiLanguageService.GetValue(errorKey), 2, 5);
        // X-Row-Invalid marks the response for the client. X-Row-Invalid-Field is added only when
        // the data service named a field.
        Response.Headers["X-Row-Invalid"] = "1";
        if (!string.IsNullOrEmpty(field))
            Response.Headers["X-Row-Invalid-Field"] = field;
        return BadRequest(_statusService.GetStatusViewModel());
    }
}
