using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Input;
using StageFlow.Models;
using StageFlow.Services;
using StageFlow.ViewModels;
using StageFlow.Views.Controls;

namespace StageFlow.Views;

/// <summary>
/// The audience window: shows the live slide, the selected one, and plays the new slide's
/// transition each time it changes.
/// </summary>
public partial class PresentationWindow : Window
{
    private readonly EditorViewModel _viewModel;
    private readonly TransitionService _transitions = new();
    private SlideView _current;
    private bool _changing;

    public PresentationWindow(EditorViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        _current = new SlideView { IsPresentation = true, Slide = viewModel.SelectedSlide };
        Stage.Children.Add(_current);
        VideoPlaybackService.SetPresentationActive(true);
        viewModel.PropertyChanged += OnViewModelChanged;
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
        Closed += (_, _) =>
        {
            viewModel.PropertyChanged -= OnViewModelChanged;
            VideoPlaybackService.SetPresentationActive(false);
            VideoPlaybackService.StopExcept([]);
        };
    }

    private void OnViewModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(EditorViewModel.SelectedSlide)) ShowLiveSlide();
    }

    /// <summary>
    /// Changes made during a transition wait for it to end; the loop then goes on until the
    /// live slide is shown, so quick changes end on the last one.
    /// </summary>
    private async void ShowLiveSlide()
    {
        if (_changing) return;
        _changing = true;
        while (_current.Slide != _viewModel.SelectedSlide)
        {
            var incoming = new SlideView { IsPresentation = true, Slide = _viewModel.SelectedSlide, IsVisible = false };
            Stage.Children.Add(incoming);
            await _transitions.PlayAsync(_current, incoming, incoming.Slide?.Transition ?? new TransitionSettings());
            Stage.Children.Remove(_current);
            // The dropped view stops following its slide's elements.
            _current.Slide = null;
            _current = incoming;
            VideoPlaybackService.StopExcept(_current.Slide?.Elements.OfType<VideoElement>().Select(video => video.Id) ?? []);
        }
        _changing = false;
    }
}
