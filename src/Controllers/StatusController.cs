/*
 * Exposes the app status to the front end: a snapshot, a server-sent event stream, a wake call
 * that signals a change, dismissal of the current message, and a startup probe. Events writes the
 * status as JSON, waits for a change or a timeout, and repeats until the request or the app stops.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Status;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using System.Text.Json;

namespace LorsaLio.LocalMoney.Controllers;

public class StatusController : Controller
{
    /// <summary>
    /// Shared options that give camel-case property names in the streamed JSON.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };
    private readonly IStatusService _statusService;
    private readonly IHostApplicationLifetime _hostApplicationLifetime;
    private readonly IAppWindow _appWindow;

    public StatusController(IStatusService statusService, IHostApplicationLifetime hostApplicationLifetime,
        IAppWindow appWindow)
    {
        _statusService = statusService;
        _hostApplicationLifetime = hostApplicationLifetime;
        _appWindow = appWindow;
    }

    public IActionResult Index()
    {
        return Ok(_statusService.GetStatusViewModel());
    }

    public async Task Events()
    {
        Response.ContentType = "text/event-stream";
        Response.Headers.CacheControl = "no-cache, no-store";
        Response.Headers.Connection = "keep-alive";
        // Buffering is turned off when the feature exists, so each event reaches the client as
        // soon as it is flushed.
        HttpContext.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();

        // The stream ends when either the client disconnects or the host starts stopping.
        using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(HttpContext.RequestAborted, _hostApplicationLifetime.ApplicationStopping);
        var cancellationToken = linkedCancellation.Token;

        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                await WriteStatusEventAsync(cancellationToken);
                // Waits 500 ms while a transient status is present and 15 s otherwise; each pass
                // resends the status even if nothing changed.
                var waitMilliseconds = _statusService.HasTransientStatus ? 500 : 15000;
                using var waitCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                waitCancellation.CancelAfter(waitMilliseconds);
                try
                {
                    // A timeout cancels only waitCancellation and is swallowed by the filter so
                    // the loop resends; a real stop falls through to the outer catch.
                    await _statusService.WaitForChangeAsync(waitCancellation.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public IActionResult Wake()
    {
        _statusService.NotifyChanged();
        return Ok(_statusService.GetStatusViewModel());
    }

    /// <summary>
    /// The status bar's close control: drops the message on display.
    /// </summary>
    public IActionResult Dismiss()
    {
        _statusService.DismissMessage();
        return Ok(_statusService.GetStatusViewModel());
    }

    public IActionResult Startup()
    {
        // Answers 503 until the window content is ready, then 204.
        return _appWindow.IsContentReady ? NoContent() : StatusCode(StatusCodes.Status503ServiceUnavailable);
    }

    private async Task WriteStatusEventAsync(CancellationToken cancellationToken)
    {
        var json = JsonSerializer.Serialize(_statusService.GetStatusViewModel(), _jsonSerializerOptions);
        // Each event is a data line ended by a blank line, as the event-stream format requires,
        // and is flushed at once.
        await Response.WriteAsync($"data: {json}\n\n", cancellationToken);
        await Response.Body.FlushAsync(cancellationToken);
    }
}
