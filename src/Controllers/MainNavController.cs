/*
 * Renders the main navigation partial view with no model and no side effects.
 */
using LorsaLio.LocalMoney.Features.Status;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class MainNavController : Controller
{
    public IActionResult Index()
    {
        return PartialView();
    }
}
