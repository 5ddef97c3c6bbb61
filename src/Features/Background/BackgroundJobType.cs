/*
 * Declares the kinds of background job; its only member is given an explicit value rather than the
 * default zero.
 */
namespace LorsaLio.LocalMoney.Features.Background;

public enum BackgroundJobType
{
    CleanupOldLogFiles = 3
}
