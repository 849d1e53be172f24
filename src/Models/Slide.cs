using System.Collections.ObjectModel;

namespace StageFlow.Models;

public sealed class Slide
{
    public string Name { get; set; } = string.Empty;
    public ObservableCollection<SlideElement> Elements { get; } = [];
    public TransitionSettings Transition { get; } = new();
}
