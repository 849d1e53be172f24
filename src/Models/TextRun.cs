namespace StageFlow.Models;

public sealed class TextRun
{
    public string Text { get; set; } = string.Empty;
    public string Color { get; set; } = "#FFFFFFFF";
    public double FontSize { get; set; } = 64;
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }

    public TextRun Clone() => (TextRun)MemberwiseClone();
}
