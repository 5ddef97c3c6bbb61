/*
 * Serves the About popup and two shell actions: launching a website chosen in it and showing the
 * log files folder in the system file manager. Website launches are limited to URLs that
 * AboutViewModel.FindWebsite accepts.
 */
using System.Diagnostics;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class HelpController : Controller
{
    private readonly ILogger<HelpController> _logger;
    private readonly IStatusService _statusService;
    private readonly IExceptionHandlerService _exceptionHandlerService;

    public HelpController(ILogger<HelpController> logger,
        IStatusService statusService,
        IExceptionHandlerService exceptionHandlerService)
    {
        _logger = logger;
        _statusService = statusService;
        _exceptionHandlerService = exceptionHandlerService;
    }

    [HttpGet]
    public IActionResult About(string popupId)
    {
        return PartialView(new AboutViewModel { PopupID = popupId, Version = Program.GetFullVersion() });
    }

    [HttpPost]
    public IActionResult OpenWebsite(string url)
    {
        // Only URLs that FindWebsite returns are launched; anything else is rejected before a
        // process starts.
        string? allowedUrl = AboutViewModel.FindWebsite(url);
        if (allowedUrl == null)
        {
            return BadRequest();
        }

        try
        {
            // Shell execute hands the URL to the system's default handler; a launch failure gives
            // BadRequest, a launch gives NoContent.
            Process.Start(new ProcessStartInfo { FileName = allowedUrl, UseShellExecute = true });
        }
        catch (Exception)
        {
            return BadRequest();
        }

        return NoContent();
    }

    [HttpGet]
    public IActionResult OpenLogFilesFolder()
    {
        // Open the folder in the OS file manager.
        try
        {
            string folder = ExceptionHandlerService.LogFilesDirectory;
            // The folder is created if it is missing so the file manager has something to open;
            // any failure is logged and the status is still returned.
            Directory.CreateDirectory(folder);
            Process.Start(new ProcessStartInfo { FileName = folder, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            _exceptionHandlerService.HandleException(ex, _logger);
        }

        return Ok(_statusService.GetStatusViewModel());
    }

}
