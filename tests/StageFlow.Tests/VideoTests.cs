/*
 * Drives real playback of a short clip through the static playback service and the editor view
 * model's selected-video properties. A helper shows a main window with a video slide and a text
 * slide and selects the video. The tests then toggle, seek and stop the clip and check the labels,
 * the volume routing between editor and presentation players, holding the position during a slider
 * drag, the end-of-clip behaviour, and stopping on slide change or delete. Timed state is polled
 * rather than assumed.
 */
using Avalonia.Headless.XUnit;
using StageFlow.Models;
using StageFlow.Services;
using StageFlow.ViewModels;
using StageFlow.Views;
using Xunit;

namespace StageFlow.Tests;

/// <summary>
/// Plays Media/clip.mp4 (two seconds) through libvlc; the video view of the headless main window
/// has no native surface, so VLC draws in a window of its own on the test run's display.
/// </summary>
public class VideoTests
{
    private static readonly string Clip = Path.Combine(AppContext.BaseDirectory, "Media", "clip.mp4");

    /// <summary>
    /// Each call builds its own view model, main window and element. The text slide lets the
    /// selection move away from the video.
    /// </summary>
    private static (EditorViewModel ViewModel, VideoElement Video) ShowVideo(bool loop = false)
    {
        var video = new VideoElement { Source = Clip, Name = "clip.mp4", Loop = loop };
        var viewModel = new EditorViewModel();
        viewModel.Slides.Add(new Slide { Name = "Video", Elements = { video } });
        viewModel.Slides.Add(new Slide { Name = "Text" });
        new MainWindow { DataContext = viewModel }.Show();
        viewModel.SelectedSlide = viewModel.Slides[0];
        viewModel.SelectedElement = video;
        return (viewModel, video);
    }

    /// <summary>
    /// Polls up to 100 times at 50 ms, about 5 seconds in all, then asserts once more so that a
    /// timeout fails.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition)
    {
        for (var tries = 0; tries < 100 && !condition(); tries++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [AvaloniaFact]
    public async Task PlayPauseSeekAndStop_DriveTheSelectedVideo()
    {
        var (viewModel, video) = ShowVideo();

        VideoPlaybackService.Toggle(video.Id);
        await WaitFor(() => VideoPlaybackService.IsPlaying(video.Id));
        Assert.Equal("❚❚", viewModel.SelectedVideoPlayPauseLabel);
        // The duration is in milliseconds, so the range allows 200 ms either side of the
        // two-second clip.
        Assert.InRange(viewModel.SelectedVideoDuration, 1800, 2200);

        VideoPlaybackService.Toggle(video.Id);
        await WaitFor(() => !VideoPlaybackService.IsPlaying(video.Id));
        // Seeking to 1000 ms while paused moves the position without starting playback. The time
        // label shows the position and the duration in whole seconds.
        viewModel.SeekSelectedVideo(1000);
        await WaitFor(() => viewModel.SelectedVideoPosition >= 900);
        Assert.Equal("▶", viewModel.SelectedVideoPlayPauseLabel);
        Assert.Equal("00:01 / 00:02", viewModel.SelectedVideoTimeLabel);

        // Stop with resetPosition sets the position back to 0 at once, without polling.
        VideoPlaybackService.Stop(video.Id, resetPosition: true);
        Assert.Equal(0, viewModel.SelectedVideoPosition);
        Assert.False(VideoPlaybackService.IsPlaying(video.Id));
    }

    [AvaloniaFact]
    public void WithTheAudienceWindowOpen_AStopRightAfterPlay_DoesNotHang()
    {
        var (viewModel, video) = ShowVideo();
        var audience = new PresentationWindow(viewModel);
        audience.Show();

        // Each player reports that it plays while Stop, or the other player's report, holds the service.
        for (var i = 0; i < 3; i++)
        {
            VideoPlaybackService.Toggle(video.Id);
            VideoPlaybackService.Stop(video.Id);
        }

        // Reaching this line at all shows that the loop did not block, and after the last Stop
        // nothing plays.
        Assert.False(VideoPlaybackService.IsPlaying(video.Id));
        audience.Close();
    }

    [AvaloniaFact]
    public async Task VolumeAndMute_ReachOnlyTheAudioOwnersPlayer()
    {
        var (viewModel, video) = ShowVideo();
        // Fetches the editor player and the presentation player for the same element. Volume 0.42
        // reaches the editor player as 42, while the presentation player stays at 0, and mute
        // drops the editor player to 0.
        var editor = VideoPlaybackService.GetPlayer(video, Clip, false, video.Volume, video.Loop);
        var presentation = VideoPlaybackService.GetPlayer(video, Clip, true, video.Volume, video.Loop);
        VideoPlaybackService.Toggle(video.Id);
        await WaitFor(() => editor.IsPlaying);

        viewModel.SelectedVideoVolume = 0.42;
        Assert.Equal((42, 0), (editor.Volume, presentation.Volume));

        viewModel.SelectedVideoMuted = true;
        Assert.Equal(0, editor.Volume);
        Assert.True(video.Muted);
        VideoPlaybackService.Stop(video.Id);
    }

    [AvaloniaFact]
    public void WhileTheSliderIsDragged_ThePositionIsHeld()
    {
        var (viewModel, _) = ShowVideo();
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // While seeking, a refresh skips the position notification but still updates the time
        // label. A seek then sends the position notification.
        viewModel.SetVideoSeeking(true);
        viewModel.RefreshVideoPlaybackStateForControls();
        Assert.DoesNotContain(nameof(EditorViewModel.SelectedVideoPosition), changed);
        Assert.Contains(nameof(EditorViewModel.SelectedVideoTimeLabel), changed);

        viewModel.SeekSelectedVideo(500);
        Assert.Contains(nameof(EditorViewModel.SelectedVideoPosition), changed);
    }

    [AvaloniaFact]
    public async Task AtItsEnd_AClipStaysPaused_OrStartsAgainWithLoop()
    {
        var (_, once) = ShowVideo();
        var (looped, again) = ShowVideo(loop: true);
        looped.SelectedLoop = true;
        VideoPlaybackService.Toggle(once.Id);
        VideoPlaybackService.Toggle(again.Id);
        await WaitFor(() => VideoPlaybackService.IsPlaying(once.Id) && VideoPlaybackService.IsPlaying(again.Id));

        // 2600 ms outlasts the two-second clip: the plain clip has stopped, and the looped clip is
        // playing again within its first 1.5 seconds.
        await Task.Delay(2600);

        Assert.False(VideoPlaybackService.IsPlaying(once.Id));
        Assert.True(VideoPlaybackService.IsPlaying(again.Id));
        Assert.InRange(VideoPlaybackService.GetPosition(again.Id), 0, 1500);
        VideoPlaybackService.Stop(again.Id);
    }

    [AvaloniaFact]
    public async Task AVideo_StopsWhenDeletedOrWhenItsSlideIsNoLongerShown()
    {
        var (viewModel, video) = ShowVideo();
        VideoPlaybackService.Toggle(video.Id);
        await WaitFor(() => VideoPlaybackService.IsPlaying(video.Id));

        // Moving to the text slide stops the video without any wait, and so does deleting the
        // element later.
        viewModel.SelectedSlide = viewModel.Slides[1];
        Assert.False(VideoPlaybackService.IsPlaying(video.Id));

        viewModel.SelectedSlide = viewModel.Slides[0];
        viewModel.SelectedElement = video;
        VideoPlaybackService.Toggle(video.Id);
        await WaitFor(() => VideoPlaybackService.IsPlaying(video.Id));
        viewModel.DeleteSelectedCommand.Execute(null);
        Assert.False(VideoPlaybackService.IsPlaying(video.Id));
    }
}
