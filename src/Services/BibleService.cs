using System.Text.Json;
using Avalonia.Platform;
using StageFlow.Models;

namespace StageFlow.Services;

/// <summary>
/// Reads the Bible text that ships with the program: languages, their translations, books and
/// chapters.
/// </summary>
public static class BibleService
{
    public static List<BibleLanguage> Load()
    {
        using var stream = AssetLoader.Open(new Uri("avares://StageFlow/Assets/bible.json"));
        return JsonSerializer.Deserialize<List<BibleLanguage>>(stream, JsonSerializerOptions.Web) ?? [];
    }
}
