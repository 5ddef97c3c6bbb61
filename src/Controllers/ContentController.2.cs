using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    /// <summary>
    /// Serves generic dialog partials that need only their popup id.
    /// </summary>
    public class ContentController : Controller
    {
        // GET: Content/DirtyConfirmationDialog?popupId=...
        public IActionResult DirtyConfirmationDialog(string popupId)
        {
            // The popup id is passed back so the client can match the dialog markup to the popup
            // that asked for it.
            var model = new DialogViewModel() { PopupID = popupId };
            return PartialView(model);
        }
    }
}
