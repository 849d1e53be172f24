using CommunityToolkit.Mvvm.ComponentModel;

namespace StageFlow.Models;

/// <summary>
/// What every element on a slide shares: its name and its place on the 1920×1080 surface.
/// </summary>
public abstract partial class SlideElement : ObservableObject
{
    [ObservableProperty] private string name = string.Empty;
    [ObservableProperty] private double x;
    [ObservableProperty] private double y;
    [ObservableProperty] private double width = 1920;
    [ObservableProperty] private double height = 1080;
    [ObservableProperty] private double rotation;
    [ObservableProperty] private double opacity = 1;
}
