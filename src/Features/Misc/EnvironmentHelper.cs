namespace LorsaLio.LocalMoney.Features.Misc
{
    /// <summary>
    /// Centralizes environment-specific flags so DEBUG-only simplifications
    /// fail-safe in Release by default.
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// True only in a DEBUG build running on Windows.
        /// </summary>
        public static bool IsDebug =>
#if DEBUG
            OperatingSystem.IsWindows();
#else
            false;
#endif
    }
}
