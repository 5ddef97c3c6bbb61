/*
 * Screenshot mode flag; as written it is always false.
 */
namespace LorsaLio.LocalMoney.Features.Screenshots
{
    public static class ScreenshotMode
    {
        public static bool IsActive => false;
    }
}
