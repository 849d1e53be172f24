namespace StageFlow.Models;

public sealed class TransitionSettings
{
    public TransitionType Type { get; set; } = TransitionType.None;

    /// <summary>
    /// In seconds.
    /// </summary>
    public double Duration { get; set; } = 0.5;
}
