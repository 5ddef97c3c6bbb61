using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class ContentController : Controller
{
    // "Discard unsaved changes?" prompt raised by the client-side navigation guard.
    public IActionResult DirtyConfirmationDialog(string popupId)
    {
        // Passing the popup ID through lets the reply target the popup that asked.
        var model = new DialogViewModel { PopupID = popupId };
        return PartialView(model);
    }
}
