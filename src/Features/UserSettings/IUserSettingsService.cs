namespace LorsaLio.LocalMoney.Features.UserSettings;

/// <summary>
/// Enumerates the possible values for the main nav location on the web ui, either left, top, or theme default.
/// </summary>
public enum MainNavLocation
{
    /// <summary>
    /// ThemeDefault leaves the location to the current theme.
    /// </summary>
    ThemeDefault, Left, Top
}

/// <summary>
/// Enumerates the possible values for the window state.
/// </summary>
public enum WindowState
{
    /// <summary>
    /// The value Maxmimized is used by that name; renaming it could break stored settings that hold
    /// it as text.
    /// </summary>
    Restored, Maxmimized, Minimized
}

/// <summary>
/// Represents the user settings API of LM.
/// </summary>
public interface IUserSettingsService
{
    /// <summary>
    /// Gets the document-independent user settings.
    /// </summary>
    UserSettings UserSettings { get; }

    /// <summary>
    /// Loads the user settings.
    /// </summary>
    void Load();

    /// <summary>
    /// Saves the user settings.
    /// </summary>
    void Save();
}
