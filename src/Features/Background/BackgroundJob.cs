/*
 * Carries a job kind and an optional untyped payload; constructors that omit either leave it at
 * its default.
 */
namespace LorsaLio.LocalMoney.Features.Background;

public class BackgroundJob
{
    public BackgroundJob()
    {
    }

    public BackgroundJob(BackgroundJobType type)
    {
        Type = type;
    }

    public BackgroundJob(BackgroundJobType type, object workload)
    {
        Type = type;
        Workload = workload;
    }

    public BackgroundJobType Type { get; set; }
    public object? Workload { get; set; }
}
