namespace StageFlow.Models;

public sealed class BibleLanguage
{
    public string Name { get; init; } = string.Empty;
    public List<BibleTranslation> Translations { get; init; } = [];
    public override string ToString() => Name;
}

public sealed class BibleTranslation
{
    public string Name { get; init; } = string.Empty;
    public List<BibleBook> Books { get; init; } = [];
    public override string ToString() => Name;
}

public sealed class BibleBook
{
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// The verse texts of each chapter the data holds, keyed by chapter number.
    /// </summary>
    public Dictionary<int, List<string>> Chapters { get; init; } = [];
    public override string ToString() => Name;
}

public sealed class BibleVerse
{
    public int Number { get; init; }
    public string Reference { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
}
