using Avalonia;
using Avalonia.Headless;
using StageFlow.Services;

[assembly: AvaloniaTestApplication(typeof(StageFlow.Tests.TestApp))]

namespace StageFlow.Tests;

/// <summary>
/// The real App on the headless platform; the kept theme goes to a file of the test run's own.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        var folder = Directory.CreateTempSubdirectory("stageflow-").FullName;
        ApplicationThemeSettingsService.FilePath = Path.Combine(folder, "theme.json");
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
