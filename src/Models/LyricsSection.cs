namespace StageFlow.Models;

public sealed class LyricsSection
{
    public string Name { get; init; } = string.Empty;
    public List<string> Lines { get; } = [];
}
