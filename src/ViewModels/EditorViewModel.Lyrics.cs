using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Models;
using StageFlow.Services;

namespace StageFlow.ViewModels;

/// <summary>
/// What the Lyrics panel binds.
/// </summary>
public partial class EditorViewModel
{
    [ObservableProperty] private string songTitle = string.Empty;
    [ObservableProperty] private string artist = string.Empty;
    [ObservableProperty] private string lyricsText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SlideCount))]
    private IReadOnlyList<LyricsSection> sections = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SlideCount))]
    private int linesPerSlide = 2;

    public int SlideCount => LyricsSlides().Count();

    /// <summary>
    /// Each section cut into slides of at most LinesPerSlide lines.
    /// </summary>
    private IEnumerable<(string Section, string[] Lines)> LyricsSlides() =>
        Sections.SelectMany(section => section.Lines.Chunk(LinesPerSlide).Select(lines => (section.Name, lines)));

    [RelayCommand]
    private async Task ImportLyrics()
    {
        if (await PickFileAsync("Import lyrics", "*.txt") is { } path)
            LyricsText = await File.ReadAllTextAsync(path);
    }

    [RelayCommand]
    private void ParseLyrics() => Sections = LyricsParser.Parse(LyricsText);

    [RelayCommand]
    private void CreateSlides()
    {
        foreach (var (section, lines) in LyricsSlides())
            AddTextSlide(string.IsNullOrWhiteSpace(SongTitle) ? section : $"{SongTitle} - {section}", string.Join("\n", lines));
    }

    [RelayCommand]
    private void ClearLyrics()
    {
        SongTitle = Artist = LyricsText = string.Empty;
        Sections = [];
    }
}
