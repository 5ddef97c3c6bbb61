namespace LorsaLio.LocalMoney.Features.Misc
{
    /// <summary>
    /// Access policy for loopback use: the cookie is not allowed on the root path.
    /// </summary>
    public class LoopbackAccessPolicy : ILoopbackAccessPolicy
    {
        /// <summary>
        /// The value is fixed, so the cookie is never allowed on the root path.
        /// </summary>
        public bool AllowCookieOnRoot => false;
    }
}
