/*
 * Covers lyrics turned into slides. The parser splits text into named sections at bracket markers.
 * The view model parses the text, counts the slides, and creates slides in chunks of a set number
 * of lines per section. It names each slide after the song and the section, and it clears its
 * fields.
 */
using Avalonia.Headless.XUnit;
using StageFlow.Models;
using StageFlow.Services;
using StageFlow.ViewModels;
using Xunit;

namespace StageFlow.Tests;

public class LyricsTests
{
    /// <summary>
    /// Text before the first marker forms an Intro section, and text after a marker on the same
    /// line belongs to that section. The blank line is dropped, which gives sections of 1, 3 and 1
    /// lines.
    /// </summary>
    private const string AmazingGrace = """
        Words by John Newton
        [Verse 1]
        Amazing grace how sweet the sound
        That saved a wretch like me

        I once was lost but now am found
        [Chorus] Was blind but now I see
        """;

    [AvaloniaFact]
    public void ParseCountAndCreate_MakeOneSlidePerChunkOfLines()
    {
        var viewModel = new EditorViewModel { SongTitle = "Amazing Grace", LyricsText = AmazingGrace, LinesPerSlide = 2 };

        viewModel.ParseLyricsCommand.Execute(null);
        viewModel.CreateSlidesCommand.Execute(null);

        Assert.Equal([1, 3, 1], viewModel.Sections.Select(section => section.Lines.Count));
        // At two lines per slide, Intro's 1 line makes 1 slide, Verse 1's 3 lines make 2, and
        // Chorus's 1 line makes 1, for 4 in all.
        Assert.Equal(4, viewModel.SlideCount);
        Assert.Equal(
            ["Amazing Grace - Intro", "Amazing Grace - Verse 1", "Amazing Grace - Verse 1", "Amazing Grace - Chorus"],
            viewModel.Slides.Select(slide => slide.Name));
        var text = Assert.IsType<TextElement>(Assert.Single(viewModel.Slides[1].Elements));
        Assert.Equal("Amazing grace how sweet the sound\nThat saved a wretch like me", text.Text);

        viewModel.ClearLyricsCommand.Execute(null);
        Assert.Equal("", viewModel.SongTitle + viewModel.Artist + viewModel.LyricsText);
        Assert.Empty(viewModel.Sections);
    }

    [AvaloniaFact]
    public void AnEmptyText_GivesNoSectionsAndCreatesNothing()
    {
        var viewModel = new EditorViewModel();

        viewModel.ParseLyricsCommand.Execute(null);
        viewModel.CreateSlidesCommand.Execute(null);

        Assert.Empty(viewModel.Sections);
        Assert.Empty(viewModel.Slides);
    }

    [Fact]
    public void Parse_KeepsTextBeforeTheFirstMarkerAndOnTheMarkerLine_AndSkipsBlankLines()
    {
        // Lines are trimmed, both CRLF and LF split lines, and whitespace-only lines are skipped.
        // A marker with nothing after it still makes an empty section.
        var sections = LyricsParser.Parse("Intro line\r\n\r\n[Bridge]   First\n  \n Second \n[Outro]");

        Assert.Equal(["Intro", "Bridge", "Outro"], sections.Select(section => section.Name));
        Assert.Equal(["Intro line"], sections[0].Lines);
        Assert.Equal(["First", "Second"], sections[1].Lines);
        Assert.Empty(sections[2].Lines);
    }

    [AvaloniaFact]
    public void SlideCount_FollowsLinesPerSlide()
    {
        var viewModel = new EditorViewModel { LyricsText = AmazingGrace };
        viewModel.ParseLyricsCommand.Execute(null);
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        viewModel.LinesPerSlide = 1;

        Assert.Contains(nameof(EditorViewModel.SlideCount), changed);
        // At one line per slide the count is 1 + 3 + 1 = 5.
        Assert.Equal(5, viewModel.SlideCount);
    }
}
