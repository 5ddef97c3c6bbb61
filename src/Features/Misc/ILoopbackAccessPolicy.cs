namespace LorsaLio.LocalMoney.Features.Misc;

/// <summary>
/// Controls how the host grants access to its loopback endpoint.
/// </summary>
public interface ILoopbackAccessPolicy
{
    /// <summary>Gets whether the host issues the access cookie on the root redirect.</summary>
    bool AllowCookieOnRoot { get; }
}
