/*
 * Keeps a fixed list of named color themes, finds one by name and writes brushes built from it
 * into an Avalonia application's resources. GetTheme resolves a name to a theme, and Apply then
 * stores eight brush resources. Some brushes are darker, translucent or tinted versions of the
 * theme colors, built by the private helpers, which all go through Mix.
 */
using Avalonia;
using Avalonia.Media;
using StageFlow.Models;

namespace StageFlow.Services;

public static class ApplicationThemeService
{
    public static IReadOnlyList<ApplicationTheme> Themes { get; } =
    [
        new()
        {
            Name = "Sky",
            PrimaryColor = Color.Parse("#0080CC"),
            AccentColor = Color.Parse("#FFC72C"),
            BackgroundColor = Color.Parse("#1E2430")
        },
        new()
        {
            Name = "VMix",
            PrimaryColor = Color.Parse("#FF9800"),
            AccentColor = Color.Parse("#4CAF50"),
            BackgroundColor = Color.Parse("#181818")
        },
        new()
        {
            Name = "Obsidian",
            PrimaryColor = Color.Parse("#9C8CFF"),
            AccentColor = Color.Parse("#2DD4BF"),
            BackgroundColor = Color.Parse("#0F1117")
        },
        new()
        {
            Name = "Graphite",
            PrimaryColor = Color.Parse("#7EB2FF"),
            AccentColor = Color.Parse("#E8EDF7"),
            BackgroundColor = Color.Parse("#202020")
        }
    ];

    /// <summary>
    /// The match ignores case, so "obsidian" finds "Obsidian"; a null or unknown name falls back to
    /// the first theme, Sky.
    /// </summary>
    public static ApplicationTheme GetTheme(string? name)
    {
        foreach (ApplicationTheme theme in Themes)
        {
            if (string.Equals(theme.Name, name, StringComparison.OrdinalIgnoreCase))
                return theme;
        }

        return Themes[0];
    }

    public static void Apply(Application? application, ApplicationTheme theme)
    {
        // A null application makes Apply do nothing.
        if (application is null)
            return;

        application.Resources["AppPrimaryBrush"] = new SolidColorBrush(theme.PrimaryColor);
        application.Resources["AppPrimaryDarkBrush"] = new SolidColorBrush(Darken(theme.PrimaryColor, 0.12));
        // WithAlpha replaces the color's own alpha, so 0x24 gives a faint wash of the primary and
        // 0x50 a stronger one.
        application.Resources["AppPrimarySoftBrush"] = new SolidColorBrush(WithAlpha(theme.PrimaryColor, 0x24));
        application.Resources["AppPrimaryMutedBrush"] = new SolidColorBrush(WithAlpha(theme.PrimaryColor, 0x50));
        application.Resources["AppAccentBrush"] = new SolidColorBrush(theme.AccentColor);
        application.Resources["AppBackgroundBrush"] = new SolidColorBrush(theme.BackgroundColor);
        // The chrome brushes move the background 8% toward black and 2% toward white.
        application.Resources["AppChromeBrush"] = new SolidColorBrush(Mix(theme.BackgroundColor, Colors.Black, 0.08));
        application.Resources["AppChromeAltBrush"] = new SolidColorBrush(Mix(theme.BackgroundColor, Colors.White, 0.02));
    }

    private static Color WithAlpha(Color color, byte alpha) =>
        Color.FromArgb(alpha, color.R, color.G, color.B);

    private static Color Darken(Color color, double amount) =>
        Mix(color, Colors.Black, amount);

    /// <summary>
    /// Linear blend per channel that keeps the source alpha. For example, an R of 30 blended toward
    /// black at 0.08 gives 30 - 2.4 = 27.6, which rounds to 28.
    /// </summary>
    private static Color Mix(Color from, Color to, double ratio)
    {
        // Clamping keeps each channel between its two endpoints, so the byte casts cannot
        // overflow.
        ratio = Math.Clamp(ratio, 0, 1);
        byte r = (byte)Math.Round(from.R + ((to.R - from.R) * ratio));
        byte g = (byte)Math.Round(from.G + ((to.G - from.G) * ratio));
        byte b = (byte)Math.Round(from.B + ((to.B - from.B) * ratio));
        return Color.FromArgb(from.A, r, g, b);
    }
}
