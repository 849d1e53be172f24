/*
 * Connects the panel's video transport buttons and progress slider to the selected video element,
 * sending play, stop, restart and seek requests to VideoPlaybackService by the video's Id. After a
 * button action, the view model refreshes the playback state shown on the controls. A slider drag
 * is split in two: pressing flags seeking, and releasing seeks to the slider's value.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using StageFlow.Models;
using StageFlow.Services;
using StageFlow.ViewModels;

namespace StageFlow.Views.Controls;

public partial class PropertiesPanel : UserControl {

    public PropertiesPanel() {
        InitializeComponent();
        // The slider's thumb handles the pointer itself, so the seek handlers take handled events too.
        VideoProgressSlider.AddHandler(PointerPressedEvent, VideoSeek_PointerPressed, handledEventsToo: true);
        VideoProgressSlider.AddHandler(PointerReleasedEvent, VideoSeek_PointerReleased, handledEventsToo: true);
    }

    private void VideoPlayPause_Click(object? sender, RoutedEventArgs e) {
        // Each handler does nothing unless the DataContext is an EditorViewModel whose selected
        // element is a VideoElement.
        if (DataContext is not EditorViewModel viewModel) return;
        if (viewModel.SelectedElement is not VideoElement video) return;

        VideoPlaybackService.Toggle(video.Id);
        // The service changes playback directly, so the view model is asked to refresh so the
        // controls match.
        viewModel.RefreshVideoPlaybackStateForControls();
    }

    private void VideoStop_Click(object? sender, RoutedEventArgs e) {
        if (DataContext is not EditorViewModel viewModel) return;
        if (viewModel.SelectedElement is not VideoElement video) return;

        VideoPlaybackService.Stop(video.Id, resetPosition: true);
        viewModel.RefreshVideoPlaybackStateForControls();
    }

    private void VideoSeek_PointerPressed(object? sender, PointerPressedEventArgs e) {
        if (DataContext is not EditorViewModel viewModel) return;
        if (viewModel.SelectedElement is not VideoElement) return;

        // Only flags seeking here; the release handler supplies the final position.
        viewModel.SetVideoSeeking(true);
    }

    private void VideoSeek_PointerReleased(object? sender, PointerReleasedEventArgs e) {
        if (DataContext is not EditorViewModel viewModel) return;
        if (viewModel.SelectedElement is not VideoElement) return;

        // The slider's double value is truncated to a long, so 1234.9 seeks to 1234.
        viewModel.SeekSelectedVideo((long)VideoProgressSlider.Value);
    }

    private void VideoRestart_Click(object? sender, RoutedEventArgs e) {
        if (DataContext is not EditorViewModel viewModel) return;
        if (viewModel.SelectedElement is not VideoElement video) return;

        VideoPlaybackService.Restart(video.Id);
        viewModel.RefreshVideoPlaybackStateForControls();
    }
}
