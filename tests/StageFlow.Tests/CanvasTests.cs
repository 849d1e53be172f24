/*
 * Exercises the editing side of the app. The view model's selected-element setters write into the
 * text model and its runs, and geometry and deletion act on the selected element. Per-slide
 * transitions are bound to a combo box in the main window, and the formatting dialog splits runs
 * at the selection. The slide view rebuilds its inlines as the model changes. Helpers build view
 * models straight from slides.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using StageFlow.Models;
using StageFlow.ViewModels;
using StageFlow.Views;
using StageFlow.Views.Controls;
using Xunit;
using TextElement = StageFlow.Models.TextElement;

namespace StageFlow.Tests;

public class CanvasTests
{
    /// <summary>
    /// Two runs whose texts join up to the element's Text, the second bold with its own colour.
    /// Tests use it to check that whole-text edits reach every run and that each run keeps its own
    /// bold.
    /// </summary>
    private static TextElement GraceText() => new()
    {
        Text = "Amazing grace",
        TextRuns =
        [
            new TextRun { Text = "Amazing " },
            new TextRun { Text = "grace", IsBold = true, Color = "#FFFF8000" }
        ]
    };

    /// <summary>
    /// Makes one slide per element and selects the first slide and the first element; called with
    /// no elements, Slides[0] throws.
    /// </summary>
    private static EditorViewModel WithSlides(params SlideElement[] elements)
    {
        var viewModel = new EditorViewModel();
        foreach (var element in elements)
            viewModel.Slides.Add(new Slide { Name = $"Slide {viewModel.Slides.Count + 1}", Elements = { element } });
        viewModel.SelectedSlide = viewModel.Slides[0];
        viewModel.SelectedElement = elements[0];
        return viewModel;
    }

    [AvaloniaFact]
    public void TextProperties_ChangeTheWholeText_FormattedRunsIncluded()
    {
        var text = GraceText();
        var viewModel = WithSlides(text);

        viewModel.SelectedFontSize = 80;
        viewModel.SelectedItalic = true;
        viewModel.SelectedColorValue = Colors.Red;
        viewModel.SelectedFontFamily = "DejaVu Sans";
        // Setting a family and then null leaves the family set, as the assertion below shows.
        viewModel.SelectedFontFamily = null;
        viewModel.SetHorizontalAlignmentCommand.Execute("Right");
        viewModel.SetVerticalAlignmentCommand.Execute("Bottom");

        // Every run takes the size, italic and colour, while run 1 keeps its bold: the
        // element-wide setters overwrite those fields but not bold.
        Assert.All(text.TextRuns, run => Assert.Equal((80d, true, Colors.Red), (run.FontSize, run.IsItalic, Color.Parse(run.Color))));
        Assert.True(text.TextRuns[1].IsBold);
        Assert.Equal((80d, true, Colors.Red, "DejaVu Sans"), (text.FontSize, text.IsItalic, Color.Parse(text.Color), text.FontFamily));
        Assert.Equal((TextAlignment.Right, VerticalAlignment.Bottom), (text.HorizontalAlignment, text.VerticalAlignment));
        Assert.Equal(Colors.Red, viewModel.SelectedColorValue);
    }

    [AvaloniaFact]
    public void GeometryAndDelete_ChangeTheSelectedElement()
    {
        var text = GraceText();
        var viewModel = WithSlides(text);
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        (viewModel.SelectedX, viewModel.SelectedY, viewModel.SelectedWidth, viewModel.SelectedHeight) = (10, 20, 300, 200);
        (viewModel.SelectedRotation, viewModel.SelectedOpacity) = (45, 0.5);
        Assert.Equal((10d, 20d, 300d, 200d, 45d, 0.5), (text.X, text.Y, text.Width, text.Height, text.Rotation, text.Opacity));
        Assert.Contains(nameof(EditorViewModel.SelectedOpacity), changed);

        viewModel.DeleteSelectedCommand.Execute(null);

        Assert.Empty(viewModel.Slides[0].Elements);
        Assert.Null(viewModel.SelectedElement);
        Assert.False(viewModel.IsTextElement);
    }

    [AvaloniaFact]
    public void EachSlide_KeepsItsOwnTransition_ChosenInThePanelList()
    {
        var viewModel = WithSlides(GraceText(), GraceText());
        var window = new MainWindow { DataContext = viewModel };
        window.Show();
        // The transition type list is found as the one combo box that holds ComboBoxItem entries;
        // index 1 is Fade, according to the assertion below.
        var types = window.GetVisualDescendants().OfType<ComboBox>().Single(box => box.Items.OfType<ComboBoxItem>().Any());

        types.SelectedIndex = 1;
        viewModel.SelectedTransitionDuration = 1.5;
        viewModel.SelectedSlide = viewModel.Slides[1];
        // RunJobs lets the bindings update before the combo box is read.
        Dispatcher.UIThread.RunJobs();
        // Slide 2 was never set, so the list shows Cut while its model type stays None.
        Assert.Equal("Cut", ((ComboBoxItem)types.SelectedItem!).Content);

        viewModel.SelectedSlide = viewModel.Slides[0];
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Fade", ((ComboBoxItem)types.SelectedItem!).Content);
        Assert.Equal((TransitionType.Fade, 1.5), (viewModel.Slides[0].Transition.Type, viewModel.Slides[0].Transition.Duration));
        Assert.Equal(TransitionType.None, viewModel.Slides[1].Transition.Type);
    }

    [AvaloniaFact]
    public async Task TheFormattingDialog_AppliesBoldToTheSelectedPart()
    {
        var text = new TextElement { Text = "Amazing grace" };
        var owner = new Window();
        owner.Show();

        var shown = TextFormattingDialog.ShowAsync(text, owner);
        Dispatcher.UIThread.RunJobs();
        var dialog = owner.OwnedWindows.Single();
        var editor = dialog.GetVisualDescendants().OfType<TextBox>().First();
        (editor.SelectionStart, editor.SelectionEnd) = (8, 13);
        Button Find(string content) => dialog.GetVisualDescendants().OfType<Button>().Single(button => Equals(button.Content, content));
        Find("B").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Find("Appliquer et fermer").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The dialog's task returns true after apply and close, and the text splits at the
        // selection into a plain run and a bold run.
        Assert.True(await shown);
        Assert.Equal([("Amazing ", false), ("grace", true)], text.TextRuns.Select(run => (run.Text, run.IsBold)));
    }

    [AvaloniaFact]
    public void TheSlideView_ShowsRunsOnlyWhereTheyJoinUpToTheText_AndFollowsChanges()
    {
        var text = GraceText();
        var view = new SlideView { Slide = new Slide { Elements = { text } } };
        new Window { Content = view }.Show();
        var block = view.GetVisualDescendants().OfType<TextBlock>().Single();
        Assert.Equal(["Amazing ", "grace"], block.Inlines!.OfType<Run>().Select(run => run.Text));
        Assert.Equal(FontWeight.Bold, ((Run)block.Inlines![1]).FontWeight);

        // After this edit the runs no longer join up to Text, so the view falls back to a single
        // run holding the whole text. Setting X moves the element's container on the canvas.
        text.Text = "Amazing grace!";
        text.X = 300;

        Assert.Equal("Amazing grace!", ((Run)Assert.Single(block.Inlines!)).Text);
        Assert.Equal(300, Canvas.GetLeft((Control)block.Parent!));
    }

    [AvaloniaFact]
    public void SelectingAnotherSlide_ClearsTheSelectedElement()
    {
        var viewModel = WithSlides(GraceText(), GraceText());

        // Changing slide clears the element selection but keeps a slide selected.
        viewModel.SelectedSlide = viewModel.Slides[1];

        Assert.Null(viewModel.SelectedElement);
        Assert.True(viewModel.HasSelectedSlide);
    }
}
