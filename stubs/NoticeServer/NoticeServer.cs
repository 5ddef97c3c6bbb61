// Stand-in for the notice site's GET /api/v1/notices (the real site can't be reached from here): a
// local HTTP server on 127.0.0.1 that answers the way NoticeService reads it. "now" is the current UTC
// time; "notice" is the newest notice of a JSON data file that is newer than the servicing/news
// timestamps the query carries (news=off leaves news out), or null.
// Data file: [{"kind":"news","timestamp":"2026-12-01T00:00:00Z","markdown":"**Hi**","images":{}}, ...]
// Start: dotnet run --project stubs/NoticeServer -- --urls http://127.0.0.1:5080 --notices notices.json
using System.Globalization;
using System.Text.Json;

namespace LorsaLio.LocalMoney.NoticeServer;

public static class NoticeServer
{
    private const string TimestampFormat = "yyyy-MM-ddTHH:mm:ssZ";
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static void Main(string[] args) => Create(args).Run();

    /// <summary>
    /// The server, reading its data file (--notices, default notices.json) on every request.
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var dataFile = app.Configuration["notices"] ?? "notices.json";
        app.MapGet("/api/v1/notices", (string? servicing, string? news) =>
        {
            var notices = File.Exists(dataFile)
                ? JsonSerializer.Deserialize<List<Notice>>(File.ReadAllText(dataFile), JsonOptions) ?? []
                : [];
            var notice = notices
                .Where(n => n.Kind == "servicing" ? IsNewer(n.Timestamp, servicing)
                    : n.Kind == "news" && news != "off" && IsNewer(n.Timestamp, news))
                .OrderByDescending(n => Parse(n.Timestamp))
                .FirstOrDefault();
            return Results.Json(new { now = DateTime.UtcNow.ToString(TimestampFormat, CultureInfo.InvariantCulture), notice }, JsonOptions);
        });
        return app;
    }

    /// <summary>
    /// True when no timestamp was seen yet, or the notice is newer than the one seen.
    /// </summary>
    private static bool IsNewer(string timestamp, string? seen) => string.IsNullOrEmpty(seen) || Parse(timestamp) > Parse(seen);

    private static DateTime Parse(string timestamp) =>
        DateTime.ParseExact(timestamp, TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

    public sealed record Notice(string Kind, string Timestamp, string Markdown, Dictionary<string, string>? Images);
}
