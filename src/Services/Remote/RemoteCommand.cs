/*
 * Holds one remote command name and an optional slide index.
 */
namespace StageFlow.Services.Remote;

public sealed class RemoteCommand
{
    public string Command { get; set; } = string.Empty;

    public int? SlideIndex { get; set; }
}
