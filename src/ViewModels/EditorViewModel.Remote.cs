using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Services.Remote;

namespace StageFlow.ViewModels;

/// <summary>
/// The remote control server and what the remote panel binds.
/// </summary>
public partial class EditorViewModel
{
    private RemoteControlServer? _remoteServer;

    [ObservableProperty] private bool isRemoteServerRunning;
    [ObservableProperty] private string remoteConnectionUrl = string.Empty;

    public void StartRemoteServer(int port = RemoteControlServer.DefaultPort)
    {
        _remoteServer = new RemoteControlServer(port,
            command => Dispatcher.UIThread.InvokeAsync(() => ExecuteRemoteCommand(command)).GetTask());
        _remoteServer.Start();
        IsRemoteServerRunning = true;
        RemoteConnectionUrl = $"http://{RemoteControlServer.LocalAddress()}:{port}/";
    }

    [RelayCommand]
    private void StopRemoteServer()
    {
        _remoteServer?.Stop();
        _remoteServer = null;
        IsRemoteServerRunning = false;
        RemoteConnectionUrl = string.Empty;
    }

    /// <summary>
    /// Moves the selected, and so the live, slide. Next on the last slide and previous on the
    /// first stay where they are; an unknown command or a goto outside the list is refused.
    /// </summary>
    private bool ExecuteRemoteCommand(RemoteCommand command)
    {
        var index = SelectedSlide is null ? -1 : Slides.IndexOf(SelectedSlide);
        int? target = command.Command.ToLowerInvariant() switch
        {
            "next" => Math.Min(index + 1, Slides.Count - 1),
            "previous" => Math.Max(index - 1, 0),
            "goto" when command.SlideIndex is { } slideIndex && slideIndex >= 0 && slideIndex < Slides.Count => slideIndex,
            _ => null
        };
        if (target is null) return false;
        if (target >= 0 && target < Slides.Count) SelectedSlide = Slides[target.Value];
        return true;
    }
}
