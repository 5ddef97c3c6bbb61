/*
 * Host lifetime that completes both the start wait and the stop request at once, doing nothing of
 * its own.
 */
using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalMoney.Features.Background;

public class PhotinoHostLifetime : IHostLifetime
{
    public Task WaitForStartAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.CompletedTask;
    }
}
