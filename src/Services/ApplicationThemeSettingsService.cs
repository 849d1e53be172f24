using System.Text.Json;
using StageFlow.Models;

namespace StageFlow.Services;

/// <summary>
/// Keeps the chosen theme between starts in a small JSON file in the user's configuration folder.
/// </summary>
public static class ApplicationThemeSettingsService
{
    public static string FilePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "StageFlow", "theme.json");

    /// <summary>
    /// A missing file gives the defaults, whose name is Sky.
    /// </summary>
    public static ApplicationThemeSettings Load() =>
        File.Exists(FilePath)
            ? JsonSerializer.Deserialize<ApplicationThemeSettings>(File.ReadAllText(FilePath)) ?? new()
            : new();

    public static void Save(ApplicationTheme theme)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(new ApplicationThemeSettings
        {
            Name = theme.Name,
            PrimaryColor = theme.PrimaryColor.ToString(),
            AccentColor = theme.AccentColor.ToString(),
            BackgroundColor = theme.BackgroundColor.ToString()
        }));
    }
}
