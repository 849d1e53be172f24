/*
 * Checks that applying a theme writes its colours into the application resources and is read back
 * by a new view model. It also checks that an unknown or deleted kept theme gives Sky. The theme
 * file is the one the test app places in a temporary folder.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using StageFlow.Services;
using StageFlow.ViewModels;
using Xunit;

namespace StageFlow.Tests;

public class ThemeTests
{
    [AvaloniaFact]
    public void ApplyingATheme_RecoloursTheAppAndIsKeptForTheNextStart()
    {
        var viewModel = new EditorViewModel();
        viewModel.SelectedTheme = viewModel.Themes.Single(theme => theme.Name == "Graphite");

        viewModel.ApplyThemeCommand.Execute(null);

        var primary = (SolidColorBrush)Application.Current!.Resources["AppPrimaryBrush"]!;
        Assert.Equal(Color.Parse("#7EB2FF"), primary.Color);
        Assert.Equal("Graphite", new EditorViewModel().SelectedTheme.Name);
    }

    [AvaloniaFact]
    public void AnUnknownOrMissingKeptTheme_GivesSky()
    {
        File.WriteAllText(ApplicationThemeSettingsService.FilePath, """{"Name":"Neon"}""");
        Assert.Equal("Sky", new EditorViewModel().SelectedTheme.Name);

        File.Delete(ApplicationThemeSettingsService.FilePath);
        Assert.Equal("Sky", new EditorViewModel().SelectedTheme.Name);
    }
}
