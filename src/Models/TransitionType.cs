namespace StageFlow.Models;

/// <summary>
/// The order matches the transition list of the properties panel, where None shows as Cut.
/// </summary>
public enum TransitionType
{
    None,
    Fade,
    Dissolve,
    SlideLeft,
    SlideRight,
    SlideUp,
    SlideDown
}
