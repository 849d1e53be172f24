namespace StageFlow.Models;

/// <summary>
/// A video file on a slide; Id keys its players in VideoPlaybackService.
/// </summary>
public sealed class VideoElement : SlideElement
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Source { get; init; } = string.Empty;
    public bool AutoPlay { get; set; }
    public bool Loop { get; set; }
    public bool Muted { get; set; }
    public double Volume { get; set; } = 1;
}
