using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using StageFlow.Models;
using StageFlow.Services;

namespace StageFlow.ViewModels;

/// <summary>
/// What the VIDEO section of the properties panel uses, and ADD VIDEO.
/// </summary>
public partial class EditorViewModel
{
    private bool _videoSeeking;

    private VideoElement? SelectedVideo => SelectedElement as VideoElement;

    public bool IsVideoElement => SelectedElement is VideoElement;
    public string SelectedVideoSource => SelectedVideo?.Source ?? string.Empty;
    public long SelectedVideoDuration => SelectedVideo is { } video ? VideoPlaybackService.GetDuration(video.Id) : 0;
    public long SelectedVideoPosition => SelectedVideo is { } video ? VideoPlaybackService.GetPosition(video.Id) : 0;

    public string SelectedVideoPlayPauseLabel =>
        SelectedVideo is { } video && VideoPlaybackService.IsPlaying(video.Id) ? "❚❚" : "▶";

    public string SelectedVideoTimeLabel =>
        $@"{TimeSpan.FromMilliseconds(SelectedVideoPosition):mm\:ss} / {TimeSpan.FromMilliseconds(SelectedVideoDuration):mm\:ss}";

    public bool SelectedAutoPlay
    {
        get => SelectedVideo?.AutoPlay ?? false;
        set => Edit<VideoElement>(video => video.AutoPlay = value);
    }

    public bool SelectedLoop
    {
        get => SelectedVideo?.Loop ?? false;
        set => Edit<VideoElement>(video =>
        {
            video.Loop = value;
            VideoPlaybackService.SetLoop(video.Id, value);
        });
    }

    public bool SelectedVideoMuted
    {
        get => SelectedVideo?.Muted ?? false;
        set => Edit<VideoElement>(video =>
        {
            video.Muted = value;
            VideoPlaybackService.SetMuted(video.Id, value);
        });
    }

    public double SelectedVideoVolume
    {
        get => SelectedVideo?.Volume ?? 1;
        set => Edit<VideoElement>(video =>
        {
            video.Volume = value;
            VideoPlaybackService.SetVolume(video.Id, value);
        });
    }

    /// <summary>
    /// While the slider is dragged its position is held, so the thumb stays under the pointer.
    /// </summary>
    public void RefreshVideoPlaybackStateForControls()
    {
        if (!_videoSeeking) OnPropertyChanged(nameof(SelectedVideoPosition));
        OnPropertyChanged(nameof(SelectedVideoDuration));
        OnPropertyChanged(nameof(SelectedVideoTimeLabel));
        OnPropertyChanged(nameof(SelectedVideoPlayPauseLabel));
    }

    public void SetVideoSeeking(bool seeking) => _videoSeeking = seeking;

    public void SeekSelectedVideo(long milliseconds)
    {
        if (SelectedVideo is { } video) VideoPlaybackService.Seek(video.Id, milliseconds);
        _videoSeeking = false;
        RefreshVideoPlaybackStateForControls();
    }

    /// <summary>
    /// Refreshes the playback state a few times a second while this video stays selected.
    /// </summary>
    private void StartVideoRefresh(SlideElement? element)
    {
        if (element is VideoElement)
            DispatcherTimer.Run(() =>
            {
                RefreshVideoPlaybackStateForControls();
                return SelectedElement == element;
            }, TimeSpan.FromMilliseconds(250));
    }

    [RelayCommand]
    private async Task AddVideo()
    {
        if (await PickFileAsync("Add a video", "*.mp4", "*.m4v", "*.mov", "*.mkv", "*.webm", "*.avi") is not { } path)
            return;
        var video = new VideoElement { Source = path, Name = Path.GetFileName(path) };
        (SelectedSlide ??= AddSlide(video.Name)).Elements.Add(video);
        SelectedElement = video;
    }
}
