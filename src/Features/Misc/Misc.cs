/*
 * Guards a local web server so that only the browser which received a random bootstrap token can
 * use it. Requests marked cross-site or same-site by Sec-Fetch-Site are refused first. A request
 * is let through when it brings the session cookie, is a root GET while cookie-on-root is enabled,
 * or is a splash GET with the bootstrap token in the query or path, and the last two also get the
 * cookie. LoopbackSession holds the random secrets and a small state that stops the token from
 * being accepted once the cookie is in use. Helpers for file names, opening files and lowercasing
 * a first letter follow.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.StaticFiles;

namespace LorsaLio.LocalMoney.Features.Misc;


public class LoopbackGateMiddleware
{
    private readonly RequestDelegate _next;

    public LoopbackGateMiddleware(RequestDelegate next)
    {
        ArgumentNullException.ThrowIfNull(next);
        _next = next;
    }

    public async Task Invoke(HttpContext httpContext, LoopbackSession loopbackSession, ILoopbackAccessPolicy loopbackAccessPolicy)
    {
        // A missing header reads as empty and passes, and this check comes before the cookie
        // check, so a valid cookie cannot bypass it.
        if (httpContext.Request.Headers["Sec-Fetch-Site"].ToString()
            is var fetchSite
            && (fetchSite.Equals("cross-site", StringComparison.OrdinalIgnoreCase)
                || fetchSite.Equals("same-site", StringComparison.OrdinalIgnoreCase)))
        {
            httpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
            return;
        }

        var tokenInPath = LoopbackSession.TryGetBootstrapPathToken(httpContext.Request.Path, out var tokenFromPath);
        var isBootstrapGet = HttpMethods.IsGet(httpContext.Request.Method)
            && (tokenInPath || httpContext.Request.Path.Equals(LoopbackSession.SplashPath, StringComparison.OrdinalIgnoreCase));

        if (httpContext.Request.Cookies[LoopbackSession.CookieName] is { } presentedCookie
            && loopbackSession.CookieEquals(presentedCookie))
        {
            // Bootstrap GETs do not count as cookie use, so reloading the splash page does not
            // close the bootstrap window.
            if (!isBootstrapGet)
            {
                loopbackSession.NoteCookiePresented();
            }
            await _next(httpContext);
            return;
        }

        if ((loopbackSession.AllowCookieOnRoot || loopbackAccessPolicy.AllowCookieOnRoot)
            && HttpMethods.IsGet(httpContext.Request.Method)
            && httpContext.Request.Path.Equals("/", StringComparison.Ordinal))
        {
            loopbackSession.AppendCookie(httpContext.Response);
            await _next(httpContext);
            return;
        }

        // A query token "t" takes precedence over a token in the path.
        var presented = (string?)httpContext.Request.Query["t"];
        if (string.IsNullOrEmpty(presented))
        {
            presented = tokenFromPath;
        }

        if (isBootstrapGet && loopbackSession.TryAcceptBootstrap(presented))
        {
            if (tokenInPath)
            {
                // The path is rewritten so later handlers see the plain splash path instead of the
                // token path.
                httpContext.Request.Path = LoopbackSession.SplashPath;
            }
            loopbackSession.AppendCookie(httpContext.Response);
            await _next(httpContext);
            return;
        }

        // No body is written, and _next is not called.
        httpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;
    }
}


public class LoopbackSession
{
    public const string CookieName = "loopback";
    public const string SplashPath = "/layout/splash";
    /// <summary>
    /// 64 hex characters are the 32 random bytes of each secret.
    /// </summary>
    public const int TokenHexLength = 64;

    private readonly byte[] _cookieBytes;
    private readonly byte[] _bootstrapBytes;

    // 0 = none, 1 = handed out in /layout/splash, 2 = a cookie has been presented
    private int _bootstrapState;

    public LoopbackSession()
    {
        _cookieBytes = RandomNumberGenerator.GetBytes(32);
        _bootstrapBytes = RandomNumberGenerator.GetBytes(32);
        CookieValue = Convert.ToHexString(_cookieBytes);
        // ToHexString gives uppercase, but lowercase tokens also match because FromHexString
        // accepts either case.
        BootstrapToken = Convert.ToHexString(_bootstrapBytes);
    }

    public string CookieValue { get; }
    public string BootstrapToken { get; }
    public bool AllowCookieOnRoot { get; private set; }

    public void EnableBrowserHostAccess()
    {
        AllowCookieOnRoot = true;
    }

    public string GetSplashUrl(int port) => $"http://127.0.0.1:{port}{SplashPath}?t={BootstrapToken}";

    public string GetBrowserSplashUrl(int port) => $"http://127.0.0.1:{port}{SplashPath}/{BootstrapToken}";

    /// <summary>
    /// Without a cookie or token this GET gets 401 from the gate, which still shows that the server
    /// answers.
    /// </summary>
    public string GetReadyCheckUrl(int port) => $"http://127.0.0.1:{port}{SplashPath}";

    public static bool TryGetBootstrapPathToken(PathString path, out string? token)
    {
        token = null;

        var value = path.Value;
        const string prefix = SplashPath + "/";

        // The path must be exactly "/layout/splash/" plus 64 characters. The prefix match ignores
        // case, and the token is checked as hex only later, in FixedEquals.
        if (value is null || value.Length != prefix.Length + TokenHexLength)
        {
            return false;
        }

        if (!value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        token = value[prefix.Length..];
        return true;
    }

    public bool CookieEquals(string? presented) => FixedEquals(_cookieBytes, presented);

    /// <summary>
    /// The token is accepted in states 0 and 1, and state 0 moves to 1. Once state 2 is reached it
    /// is refused.
    /// </summary>
    public bool TryAcceptBootstrap(string? token)
    {
        if (!FixedEquals(_bootstrapBytes, token))
        {
            return false;
        }

        if (Volatile.Read(ref _bootstrapState) == 2)
        {
            return false;
        }

        Interlocked.CompareExchange(ref _bootstrapState, 1, 0);
        return true;
    }

    public void NoteCookiePresented()
    {
        // Only state 1 moves to 2. A cookie obtained through the root path leaves state 0, so the
        // token stays usable.
        Interlocked.CompareExchange(ref _bootstrapState, 2, 1);
    }

    public void AppendCookie(HttpResponse response)
    {
        // With no expiry set this is a session cookie; HttpOnly keeps it from page scripts, and
        // Strict keeps browsers from sending it on cross-site requests.
        response.Cookies.Append(CookieName, CookieValue, new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Strict,
            Path = "/",
        });
    }

    /// <summary>
    /// Input of the wrong length or with non-hex characters returns false before comparing.
    /// FixedTimeEquals then compares every byte without stopping at the first one that differs.
    /// </summary>
    private static bool FixedEquals(byte[] secret, string? presented)
    {
        if (presented is null || presented.Length != secret.Length * 2)
        {
            return false;
        }

        byte[] presentedBytes;

        try
        {
            presentedBytes = Convert.FromHexString(presented);
        }
        catch (FormatException)
        {
            return false;
        }
        catch (ArgumentException)
        {
            return false;
        }

        return CryptographicOperations.FixedTimeEquals(secret, presentedBytes);
    }
}


public static class PathHelper
{
    /// <summary>
    /// For example, " a/b. " is trimmed, '/' becomes '_', and the trailing dot is removed, giving
    /// "a_b". Which characters are invalid depends on the platform.
    /// </summary>
    public static string? SanitizeFileName(string? name, string? fallback = null)
    {
        if (string.IsNullOrWhiteSpace(name))
            return fallback;

        var invalid = Path.GetInvalidFileNameChars();
        var builder = new System.Text.StringBuilder(name.Length);

        foreach (var character in name.Trim())
        {
            builder.Append(Array.IndexOf(invalid, character) >= 0 ? '_' : character);
        }

        var sanitized = builder.ToString().Trim('.', ' ');

        return string.IsNullOrEmpty(sanitized) ? fallback : sanitized;
    }

    public static string? EnsureExtension(string? path, string extension)
    {
        if (string.IsNullOrWhiteSpace(path))
            return path;

        if (string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
            return path;

        // For example, with ".csv", "report" becomes "report.csv" and "report.txt" becomes
        // "report.csv".
        return string.IsNullOrEmpty(Path.GetExtension(path)) ? path + extension : Path.ChangeExtension(path, extension);
    }

    public static void OpenWithDefaultApp(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException("Path is required.", nameof(path));

        // With shell execute the path opens in its associated application, and the returned
        // process handle is disposed at once without waiting.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = path,
            UseShellExecute = true,
        })?.Dispose();
    }
}


public static class StringExtensions
{
    public static string FirstCharToLowerCase(this string str)
    {
        // "Name" gives "name" and "A" gives "a", while empty input or text starting with a
        // non-uppercase character is returned unchanged. char.ToLower uses the current culture.
        return !string.IsNullOrEmpty(str) && char.IsUpper(str[0])
           ? str.Length == 1 ? char.ToLower(str[0]).ToString() : char.ToLower(str[0]) + str[1..]
           : str;
    }
}
