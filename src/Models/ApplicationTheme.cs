/*
 * Immutable named theme holding primary, accent and background colors, all required at
 * initialization.
 */
using Avalonia.Media;

namespace StageFlow.Models;

public sealed class ApplicationTheme
{
    public required string Name { get; init; }
    public required Color PrimaryColor { get; init; }
    public required Color AccentColor { get; init; }
    public required Color BackgroundColor { get; init; }
}
