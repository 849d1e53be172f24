/*
 * Mutable theme settings stored as ARGB hex strings; the defaults equal the Sky theme's colors,
 * fully opaque.
 */
namespace StageFlow.Models;

public sealed class ApplicationThemeSettings
{
    public string Name { get; set; } = "Sky";
    public string PrimaryColor { get; set; } = "#FF0080CC";
    public string AccentColor { get; set; } = "#FFFFC72C";
    public string BackgroundColor { get; set; } = "#FF1E2430";
}
