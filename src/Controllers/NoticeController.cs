/*
 * Shows a pending notice in a popup and records whether the user wants news shown. Index takes
 * whatever the notice service has pending and renders it as a partial view. News stores the posted
 * hide-news choice in user settings.
 */
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    public class NoticeController : Controller
    {
        private readonly NoticeService _noticeService;
        private readonly IUserSettingsService _userSettingsService;

        public NoticeController(NoticeService noticeService, IUserSettingsService userSettingsService)
        {
            _noticeService = noticeService;
            _userSettingsService = userSettingsService;
        }

        [HttpGet]
        public IActionResult Index(string popupId)
        {
            // TakePending may yield null, and the null-conditional reads then give IsNews false
            // and a null Html, so the popup view still renders without a notice.
            var pending = _noticeService.TakePending();
            return PartialView(new NoticeViewModel
            {
                PopupID = popupId,
                IsNews = pending?.Kind == "news",
                Html = pending?.Html
            });
        }

        [HttpPost]
        public IActionResult News(NoticeNewsForm form)
        {
            // The stored flag is the inverse of the posted checkbox. Settings are saved at once,
            // and the action answers 204 with no body.
            _userSettingsService.UserSettings.ShowNews = !form.HideNews;
            _userSettingsService.Save();
            return NoContent();
        }
    }
}
