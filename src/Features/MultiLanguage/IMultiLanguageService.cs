using Microsoft.AspNetCore.Html;
using System.Globalization;

namespace LorsaLio.LocalMoney.Features.MultiLanguage;

/// <summary>
/// Represents the API for multi-language support.
/// </summary>
public interface IMultiLanguageService
{
    /// <summary>
    /// Gets the localized text for a specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="arguments">The list of arguments which will substitute the placeholders in the localized text.</param>
    /// <returns>The localized text in the current language.</returns>
    string GetValue(string key, params string[] arguments);

    /// <summary>
    /// Gets the fallback localized text for a specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="arguments">The list of arguments which will substitute the placeholders in the localized text.</param>
    /// <returns>The localized text in English.</returns>
    string GetFallbackValue(string key, params string[] arguments);

    /// <summary>
    /// Gets the HTML-encoded localized text for a specified key. Safe to concatenate into a greater HtmlString.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="arguments">The list of arguments which will substitute the placeholders in the localized text.</param>
    /// <returns>The HTML-encoded localized text in the current language.</returns>
    HtmlString GetValueHtml(string key, params string[] arguments);

    /// <summary>
    /// Gets or sets the language code of the current language.
    /// </summary>
    string CurrentLanguageCode { get; set; }

    /// <summary>
    /// Gets the list of supported languages.
    /// </summary>
    List<Language> SupportedLanguages { get; }

    /// <summary>
    /// Gets the current culture of the current language.
    /// </summary>
    CultureInfo CurrentCulture { get; }

    /// <summary>
    /// Sets the culture of the executing thread.
    /// </summary>
    void ApplyCulture();
}
