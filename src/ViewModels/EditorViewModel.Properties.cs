using System.Runtime.CompilerServices;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Models;
using StageFlow.Services;

namespace StageFlow.ViewModels;

/// <summary>
/// What the properties panel binds: the selected element and the selected slide's transition.
/// Each property reads and writes the model, so the canvas follows at once.
/// </summary>
public partial class EditorViewModel
{
    [ObservableProperty] private SlideElement? selectedElement;

    private TextElement? SelectedTextElement => SelectedElement as TextElement;

    public bool HasSelectedSlide => SelectedSlide is not null;
    public bool IsTextElement => SelectedElement is TextElement;

    // A new selection changes what every panel field shows.
    partial void OnSelectedSlideChanged(Slide? value)
    {
        SelectedElement = null;
        VideoPlaybackService.StopExcept(value?.Elements.OfType<VideoElement>().Select(video => video.Id) ?? []);
        OnPropertyChanged(string.Empty);
    }

    partial void OnSelectedElementChanged(SlideElement? value)
    {
        OnPropertyChanged(string.Empty);
        StartVideoRefresh(value);
    }

    public void RefreshSelectedElement() => OnPropertyChanged(string.Empty);

    public string SelectedText
    {
        get => SelectedTextElement?.Text ?? string.Empty;
        set => EditText(text => text.Text = value);
    }

    private IReadOnlyList<string>? _availableFonts;
    public IReadOnlyList<string> AvailableFonts =>
        _availableFonts ??= FontManager.Current.SystemFonts.Select(font => font.Name).Order().ToList();

    public string? SelectedFontFamily
    {
        get => SelectedTextElement?.FontFamily;
        // A list that cannot show the current font hands back null, which keeps it.
        set => EditText(text => text.FontFamily = value ?? text.FontFamily);
    }

    public double SelectedFontSize
    {
        get => SelectedTextElement?.FontSize ?? 0;
        set => EditText(text => text.FontSize = value, run => run.FontSize = value);
    }

    public bool SelectedBold
    {
        get => SelectedTextElement?.IsBold ?? false;
        set => EditText(text => text.IsBold = value, run => run.IsBold = value);
    }

    public bool SelectedItalic
    {
        get => SelectedTextElement?.IsItalic ?? false;
        set => EditText(text => text.IsItalic = value, run => run.IsItalic = value);
    }

    public Color SelectedColorValue
    {
        get => Color.Parse(SelectedTextElement?.Color ?? "#FFFFFFFF");
        set => EditText(text => text.Color = value.ToString(), run => run.Color = value.ToString());
    }

    [RelayCommand]
    private void SetHorizontalAlignment(string alignment) =>
        EditText(text => text.HorizontalAlignment = Enum.Parse<TextAlignment>(alignment));

    [RelayCommand]
    private void SetVerticalAlignment(string alignment) =>
        EditText(text => text.VerticalAlignment = Enum.Parse<VerticalAlignment>(alignment));

    /// <summary>
    /// Changes the selected text element; a run setter also changes each formatted run, so the
    /// whole text shows the change.
    /// </summary>
    private void EditText(Action<TextElement> edit, Action<TextRun>? editRun = null,
        [CallerMemberName] string? property = null) => Edit<TextElement>(text =>
    {
        edit(text);
        if (editRun is null) return;
        text.TextRuns.ForEach(editRun);
        text.TextRuns = [.. text.TextRuns];
    }, property);

    /// <summary>
    /// Changes the selected element when it is of the given type, then tells the views that show
    /// the calling property; otherwise does nothing.
    /// </summary>
    private void Edit<T>(Action<T> edit, [CallerMemberName] string? property = null) where T : SlideElement
    {
        if (SelectedElement is not T element) return;
        edit(element);
        OnPropertyChanged(property);
    }

    public double SelectedX
    {
        get => SelectedElement?.X ?? 0;
        set => Edit<SlideElement>(element => element.X = value);
    }

    public double SelectedY
    {
        get => SelectedElement?.Y ?? 0;
        set => Edit<SlideElement>(element => element.Y = value);
    }

    public double SelectedWidth
    {
        get => SelectedElement?.Width ?? 0;
        set => Edit<SlideElement>(element => element.Width = value);
    }

    public double SelectedHeight
    {
        get => SelectedElement?.Height ?? 0;
        set => Edit<SlideElement>(element => element.Height = value);
    }

    public double SelectedRotation
    {
        get => SelectedElement?.Rotation ?? 0;
        set => Edit<SlideElement>(element => element.Rotation = value);
    }

    public double SelectedOpacity
    {
        get => SelectedElement?.Opacity ?? 1;
        set => Edit<SlideElement>(element => element.Opacity = value);
    }

    [RelayCommand]
    private void DeleteSelected()
    {
        if (SelectedElement is VideoElement video) VideoPlaybackService.Stop(video.Id);
        if (SelectedElement is { } element) SelectedSlide?.Elements.Remove(element);
        SelectedElement = null;
    }

    /// <summary>
    /// The panel's list shows the types in TransitionType's order, Cut first for None.
    /// </summary>
    public TransitionType SelectedTransitionType
    {
        get => SelectedSlide?.Transition.Type ?? TransitionType.None;
        set { if (SelectedSlide is { } slide) slide.Transition.Type = value; }
    }

    public double SelectedTransitionDuration
    {
        get => SelectedSlide?.Transition.Duration ?? 0;
        set
        {
            if (SelectedSlide is not { } slide) return;
            slide.Transition.Duration = value;
            OnPropertyChanged();
        }
    }
}
