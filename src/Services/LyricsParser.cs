using System.Text.RegularExpressions;
using StageFlow.Models;

namespace StageFlow.Services;

public static partial class LyricsParser
{
    [GeneratedRegex(@"^\[([^\]]+)\]\s*(.*)$")]
    private static partial Regex SectionMarker();

    /// <summary>
    /// A bracketed name at the start of a line, such as [Chorus], starts a section; text after it
    /// is the section's first line. Blank lines are skipped, and lines before the first marker
    /// make a section named Intro.
    /// </summary>
    public static List<LyricsSection> Parse(string text)
    {
        var sections = new List<LyricsSection>();
        foreach (var rawLine in text.Split('\n'))
        {
            var line = rawLine.Trim();
            var marker = SectionMarker().Match(line);
            if (marker.Success)
            {
                sections.Add(new LyricsSection { Name = marker.Groups[1].Value.Trim() });
                line = marker.Groups[2].Value;
            }
            if (line.Length == 0) continue;
            if (sections.Count == 0) sections.Add(new LyricsSection { Name = "Intro" });
            sections[^1].Lines.Add(line);
        }
        return sections;
    }
}
