using System.Text.Json;
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.UserSettings;

/// <summary>
/// Loads the user settings at start and saves them as JSON in the user's settings folder.
/// </summary>
public class UserSettingsService : IUserSettingsService
{
    private readonly object _lock = new();
    /// <summary>
    /// Enums are kept as text (see WindowState), so stored files survive reordered members.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

    /// <summary>
    /// The settings file in the user's settings folder.
    /// </summary>
    public static string SettingsFilePath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "LocalMoney", "usersettings.json");

    public UserSettings UserSettings { get; private set; } = new();

    public UserSettingsService()
    {
        Load();
    }

    /// <summary>
    /// The folder the file dialogs start in: the user's documents folder, else the home folder.
    /// </summary>
    public static string GetUserFolder()
    {
        var documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        return !string.IsNullOrEmpty(documents) && Directory.Exists(documents)
            ? documents
            : Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    }

    public void Load()
    {
        lock (_lock)
        {
            try
            {
                if (File.Exists(SettingsFilePath))
                    UserSettings = JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(SettingsFilePath), JsonOptions) ?? new();
            }
            catch (Exception e) when (e is JsonException or IOException)
            {
                UserSettings = new();
            }
        }
    }

    public void Save()
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
            File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(UserSettings, JsonOptions));
        }
    }
}
