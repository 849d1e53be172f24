using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LibVLCSharp.Shared;
using StageFlow.Services;
using StageFlow.ViewModels;
using StageFlow.Views;

namespace StageFlow;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // Readies libvlc (X threads on Linux, the version check) before VideoPlaybackService makes
        // its LibVLC instance.
        Core.Initialize();
    }

    /// <summary>
    /// Shows the splash, then puts the main window, with the kept theme applied and the remote
    /// server started, in its place.
    /// </summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var splash = new SplashWindow();
            desktop.MainWindow = splash;
            DispatcherTimer.RunOnce(() =>
            {
                var viewModel = new EditorViewModel();
                ApplicationThemeService.Apply(this, viewModel.SelectedTheme);
                viewModel.StartRemoteServer();
                desktop.MainWindow = new MainWindow { DataContext = viewModel };
                desktop.MainWindow.Show();
                splash.Close();
            }, TimeSpan.FromSeconds(1.5));
        }

        base.OnFrameworkInitializationCompleted();
    }
}
