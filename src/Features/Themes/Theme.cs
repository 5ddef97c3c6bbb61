namespace LorsaLio.LocalMoney.Features.Themes;

/// <summary>
/// A colour theme; its stylesheet is Themes/{Code}.css beside the program.
/// </summary>
public class Theme
{
    public string Code { get; set; } = string.Empty;
    public string NameKey { get; set; } = string.Empty;
}
