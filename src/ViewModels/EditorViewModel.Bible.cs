using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Models;
using StageFlow.Services;

namespace StageFlow.ViewModels;

/// <summary>
/// What the Bible panel binds.
/// </summary>
public partial class EditorViewModel
{
    public IReadOnlyList<BibleLanguage> Languages { get; } = BibleService.Load();
    public IReadOnlyList<BibleTranslation> Translations => SelectedLanguage?.Translations ?? [];
    public IReadOnlyList<BibleBook> Books => SelectedTranslation?.Books ?? [];

    [ObservableProperty] private BibleLanguage? selectedLanguage;
    [ObservableProperty] private BibleTranslation? selectedTranslation;
    [ObservableProperty] private BibleBook? selectedBook;
    [ObservableProperty] private int selectedChapter = 1;
    [ObservableProperty] private IReadOnlyList<BibleVerse> verses = [];
    [ObservableProperty] private BibleVerse? selectedVerse;
    [ObservableProperty] private string searchText = string.Empty;
    [ObservableProperty] private int versesPerSlide = 2;
    [ObservableProperty] private string statusMessage = string.Empty;

    private IReadOnlyList<BibleVerse> _chapterVerses = [];
    private string _chapterName = string.Empty;

    // The next list changes before its first entry is chosen, so the choice is one of its items.
    partial void OnSelectedLanguageChanged(BibleLanguage? value)
    {
        OnPropertyChanged(nameof(Translations));
        SelectedTranslation = Translations.FirstOrDefault();
    }

    partial void OnSelectedTranslationChanged(BibleTranslation? value)
    {
        OnPropertyChanged(nameof(Books));
        SelectedBook = Books.FirstOrDefault();
    }

    [RelayCommand]
    private void LoadChapter()
    {
        _chapterName = $"{SelectedBook?.Name} {SelectedChapter}";
        _chapterVerses = SelectedBook?.Chapters.GetValueOrDefault(SelectedChapter) is { } texts
            ? texts.Select((text, index) => new BibleVerse
            {
                Number = index + 1,
                Reference = $"{_chapterName}:{index + 1}",
                Text = text
            }).ToList()
            : [];
        Verses = _chapterVerses;
        StatusMessage = _chapterVerses.Count > 0
            ? $"{_chapterName}: {_chapterVerses.Count} verses loaded."
            : $"{_chapterName} is not in the Bible data.";
    }

    [RelayCommand]
    private void Search()
    {
        Verses = string.IsNullOrWhiteSpace(SearchText)
            ? _chapterVerses
            : _chapterVerses.Where(verse => verse.Text.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToList();
        StatusMessage = $"{Verses.Count} verses found.";
    }

    [RelayCommand]
    private void AddSelectedVerse()
    {
        if (SelectedVerse is not { } verse)
        {
            StatusMessage = "Select a verse to add.";
            return;
        }
        AddTextSlide(verse.Reference, $"{verse.Text}\n{verse.Reference}");
        StatusMessage = $"Added {verse.Reference}.";
    }

    [RelayCommand]
    private void AddChapter()
    {
        if (_chapterVerses.Count == 0)
        {
            StatusMessage = "Load a chapter first.";
            return;
        }
        var slides = _chapterVerses.Chunk(VersesPerSlide).ToList();
        foreach (var verses in slides)
        {
            var range = verses.Length == 1 ? $"{verses[0].Number}" : $"{verses[0].Number}-{verses[^1].Number}";
            AddTextSlide($"{_chapterName}:{range}", string.Join("\n", verses.Select(verse => $"{verse.Number} {verse.Text}")));
        }
        StatusMessage = $"Added {slides.Count} slides from {_chapterName}.";
    }
}
