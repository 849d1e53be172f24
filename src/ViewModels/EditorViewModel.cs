using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Models;
using StageFlow.Services;

namespace StageFlow.ViewModels;

/// <summary>
/// The one DataContext of the main window; each panel's members stand in a partial file of its own.
/// </summary>
public partial class EditorViewModel : ObservableObject
{
    public EditorViewModel()
    {
        SelectedLanguage = Languages.FirstOrDefault();
    }

    public ObservableCollection<Slide> Slides { get; } = [];

    [ObservableProperty] private Slide? selectedSlide;

    public IReadOnlyList<ApplicationTheme> Themes => ApplicationThemeService.Themes;

    [ObservableProperty] private ApplicationTheme selectedTheme =
        ApplicationThemeService.GetTheme(ApplicationThemeSettingsService.Load().Name);

    [RelayCommand]
    private void ApplyTheme()
    {
        ApplicationThemeService.Apply(Application.Current, SelectedTheme);
        ApplicationThemeSettingsService.Save(SelectedTheme);
    }

    private Slide AddSlide(string name)
    {
        var slide = new Slide { Name = name };
        Slides.Add(slide);
        return slide;
    }

    private void AddTextSlide(string name, string text) =>
        AddSlide(name).Elements.Add(new TextElement
        {
            Name = "Text",
            Text = text,
            X = 100,
            Y = 100,
            Width = 1720,
            Height = 880
        });

    /// <summary>
    /// Opens a file picker on the main window; null when it is cancelled.
    /// </summary>
    private static async Task<string?> PickFileAsync(string title, params string[] patterns)
    {
        if ((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow is not { } window)
            return null;
        var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            FileTypeFilter = [new FilePickerFileType(title) { Patterns = patterns }]
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }
}
