using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StageFlow.Models;

/// <summary>
/// A block of text; TextRuns style parts of it when their texts join up to exactly Text.
/// </summary>
public sealed partial class TextElement : SlideElement
{
    [ObservableProperty] private string text = string.Empty;
    [ObservableProperty] private List<TextRun> textRuns = [];
    /// <summary>
    /// A colour string that Color.Parse reads, such as "#FFFFFFFF".
    /// </summary>
    [ObservableProperty] private string color = "#FFFFFFFF";
    /// <summary>
    /// Empty means the program's default font.
    /// </summary>
    [ObservableProperty] private string fontFamily = string.Empty;
    [ObservableProperty] private double fontSize = 64;
    [ObservableProperty] private bool isBold;
    [ObservableProperty] private bool isItalic;
    [ObservableProperty] private TextAlignment horizontalAlignment = TextAlignment.Center;
    [ObservableProperty] private VerticalAlignment verticalAlignment = VerticalAlignment.Center;
}
