/*
 * Drives the scripture side of the editor view model through its public properties and commands:
 * choosing a language, book and chapter, loading, filtering by search text, and turning verses
 * into slides. The assertions pin the shipped texts, the status messages for missing input, and
 * how verses are grouped into named slides.
 */
using Avalonia.Headless.XUnit;
using StageFlow.Models;
using StageFlow.ViewModels;
using Xunit;

namespace StageFlow.Tests;

public class BibleTests
{
    /// <summary>
    /// Sets the choices in this order because a language choice refills the books list, as a test
    /// below checks. A name that is not in its list makes Single throw.
    /// </summary>
    private static EditorViewModel Load(string language, string book, int chapter)
    {
        var viewModel = new EditorViewModel();
        viewModel.SelectedLanguage = viewModel.Languages.Single(item => item.Name == language);
        viewModel.SelectedBook = viewModel.Books.Single(item => item.Name == book);
        viewModel.SelectedChapter = chapter;
        viewModel.LoadChapterCommand.Execute(null);
        return viewModel;
    }

    [AvaloniaFact]
    public void LoadSearchAndAdd_WorkOnTheShippedText()
    {
        var viewModel = Load("Français", "1 Jean", 4);
        Assert.Equal(21, viewModel.Verses.Count);

        // The search replaces Verses with the matching verses, so Verses[1] below is verse 8, not
        // verse 2.
        viewModel.SearchText = "AMOUR";
        viewModel.SearchCommand.Execute(null);
        Assert.Equal([7, 8, 9, 10, 12, 16, 17, 18], viewModel.Verses.Select(verse => verse.Number));

        viewModel.SelectedVerse = viewModel.Verses[1];
        viewModel.AddSelectedVerseCommand.Execute(null);
        var slide = Assert.Single(viewModel.Slides);
        Assert.Equal("1 Jean 4:8", slide.Name);
        Assert.Equal("Celui qui n'aime pas n'a pas connu Dieu, car Dieu est amour.\n1 Jean 4:8",
            Assert.IsType<TextElement>(Assert.Single(slide.Elements)).Text);

        var english = Load("English", "Psalms", 23);
        english.VersesPerSlide = 2;
        english.AddChapterCommand.Execute(null);
        // Six verses at two per slide give three slides, each named by its verse range.
        Assert.Equal(["Psalms 23:1-2", "Psalms 23:3-4", "Psalms 23:5-6"], english.Slides.Select(item => item.Name));
        Assert.StartsWith("1 The LORD is my shepherd; I shall not want.\n2 He maketh me",
            ((TextElement)english.Slides[0].Elements[0]).Text);
    }

    [AvaloniaFact]
    public void EachChoice_FillsTheNextListWithItsFirstEntry()
    {
        var viewModel = new EditorViewModel();
        Assert.Equal("Français", viewModel.SelectedLanguage?.Name);
        Assert.Equal("Psaumes", viewModel.SelectedBook?.Name);

        viewModel.SelectedLanguage = viewModel.Languages[1];

        Assert.Equal("King James Version", viewModel.SelectedTranslation?.Name);
        Assert.Equal(["Psalms", "1 John"], viewModel.Books.Select(book => book.Name));
        Assert.Equal("Psalms", viewModel.SelectedBook?.Name);
    }

    [AvaloniaFact]
    public void AChapterNotHeld_EmptiesTheVersesAndSaysSo()
    {
        // Psalms 24 is not in the shipped text. Loading it empties Verses and names the chapter in
        // the status, and adding the chapter is then refused.
        var viewModel = Load("English", "Psalms", 24);

        Assert.Empty(viewModel.Verses);
        Assert.Contains("Psalms 24", viewModel.StatusMessage);
        viewModel.AddChapterCommand.Execute(null);
        Assert.Empty(viewModel.Slides);
        Assert.Equal("Load a chapter first.", viewModel.StatusMessage);
    }

    [AvaloniaFact]
    public void AnEmptySearch_ShowsTheWholeChapterAgain()
    {
        var viewModel = Load("English", "1 John", 4);
        viewModel.SearchText = "fear";
        viewModel.SearchCommand.Execute(null);
        Assert.Single(viewModel.Verses);

        viewModel.SearchText = "";
        viewModel.SearchCommand.Execute(null);

        Assert.Equal(21, viewModel.Verses.Count);
    }

    [AvaloniaFact]
    public void TheLastSlideOfAChapter_HoldsTheVersesLeft()
    {
        var viewModel = Load("English", "1 John", 4);
        viewModel.VersesPerSlide = 2;
        viewModel.SearchText = "love";
        viewModel.SearchCommand.Execute(null);

        viewModel.AddChapterCommand.Execute(null);

        // Eleven slides at two verses each means 21 verses went in, which is the whole chapter by
        // the count in the test above. Adding the chapter therefore does not follow the search
        // filter. The last slide holds verse 21 alone, so its name has no range.
        Assert.Equal(11, viewModel.Slides.Count);
        Assert.Equal("1 John 4:21", viewModel.Slides[^1].Name);
        Assert.StartsWith("21 And this commandment", ((TextElement)viewModel.Slides[^1].Elements[0]).Text);
    }

    [AvaloniaFact]
    public void AddingWithNoVerseSelected_AddsNothingAndAsksForOne()
    {
        var viewModel = Load("Français", "Psaumes", 23);

        // Even with a chapter loaded, adding with no verse selected is refused with a prompt.
        viewModel.AddSelectedVerseCommand.Execute(null);

        Assert.Empty(viewModel.Slides);
        Assert.Equal("Select a verse to add.", viewModel.StatusMessage);
    }
}
