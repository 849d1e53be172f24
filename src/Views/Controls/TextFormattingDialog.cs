/*
 * Shows a modal Avalonia window where the user selects character ranges of a TextElement's text
 * and applies bold, italic, size or colour to them. Edits go to a private list of style runs, and
 * the element is changed only when the user confirms. Each style button hands an action to
 * ApplyToSelection, which works out the range and calls ApplyRunStyle. ApplyRunStyle splits the
 * text into one run per character, changes the chosen range, and lets MergeAdjacentRuns join
 * neighbours with equal style. On confirm, NormalizeRuns checks the runs against the final text.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using StageFlow.Models;

namespace StageFlow.Views.Controls;

internal static class TextFormattingDialog
{
    /// <summary>
    /// Returns true only when the user closes with the confirm button; on cancel textElement is
    /// left untouched.
    /// </summary>
    public static async Task<bool> ShowAsync(TextElement textElement, Window owner)
    {
        var editor = new TextBox
        {
            Text = textElement.Text,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 100,
            Height = 150,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };

        // Existing runs are reused only when their joined text equals the element's text, and they
        // are cloned so edits stay private until confirmation; otherwise one run carrying the
        // element-wide style covers the whole text.
        var workingRuns = textElement.TextRuns.Count > 0 &&
                         string.Concat(textElement.TextRuns.Select(run => run.Text)) == textElement.Text
            ? textElement.TextRuns.Select(run => run.Clone()).ToList()
            : new List<TextRun>
            {
                new TextRun
                {
                    Text = textElement.Text,
                    Color = textElement.Color,
                    FontSize = textElement.FontSize,
                    IsBold = textElement.IsBold,
                    IsItalic = textElement.IsItalic
                }
            };

        Color selectedColor;
        try
        {
            // Color.Parse throws on a string it cannot read, so white is used instead.
            selectedColor = Color.Parse(workingRuns.FirstOrDefault()?.Color ?? textElement.Color);
        }
        catch
        {
            selectedColor = Colors.White;
        }

        // The size is shown with no decimals, so 24.4 appears as 24.
        var sizeBox = new TextBox { Width = 72, Text = (workingRuns.FirstOrDefault()?.FontSize ?? textElement.FontSize).ToString("0", CultureInfo.InvariantCulture) };
        var status = new TextBlock { Text = "Sélectionne une portion du texte, puis choisis une mise en forme.", TextWrapping = TextWrapping.Wrap };
        var colorPicker = new ColorPicker { Color = selectedColor, Width = 220, Height = 250 };
        // The lambda captures selectedColor, so the colour button always applies the picker's
        // latest value.
        colorPicker.ColorChanged += (_, e) => selectedColor = e.NewColor;

        // These hold the last non-empty selection, used when the live selection has collapsed by
        // the time a button acts.
        int rememberedSelectionStart = 0;
        int rememberedSelectionLength = 0;

        // Do not rely only on TextBox.SelectionStart/End: the focus-loss event can occur
        // before ApplyToSelection reads those values. We trace the last non-empty selection
        // directly from Avalonia pointer/keyboard events and use it as a saved position when needed.
        void RememberSelection()
        {
            var start = Math.Min(editor.SelectionStart, editor.SelectionEnd);
            var length = Math.Abs(editor.SelectionEnd - editor.SelectionStart);
            // Only a non-empty selection overwrites the saved one, so a bare caret never erases
            // it.
            if (length > 0)
            {
                rememberedSelectionStart = start;
                rememberedSelectionLength = length;
            }
        }

        // Posting the call defers it until the TextBox has finished updating its selection for
        // this pointer or key event.
        editor.PointerMoved += (_, _) => Dispatcher.UIThread.Post(RememberSelection);
        editor.PointerReleased += (_, _) => Dispatcher.UIThread.Post(RememberSelection);
        editor.KeyUp += (_, _) => Dispatcher.UIThread.Post(RememberSelection);
        editor.LostFocus += (_, _) => RememberSelection();
        editor.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBox.SelectionStartProperty || e.Property == TextBox.SelectionEndProperty)
            {
                RememberSelection();
            }
        };

        void ApplyToSelection(Action<TextRun> apply)
        {
            // Saves the current selection first, so a live selection wins over an older remembered
            // one.
            RememberSelection();

            var start = Math.Min(editor.SelectionStart, editor.SelectionEnd);
            var length = Math.Abs(editor.SelectionEnd - editor.SelectionStart);

            if (length <= 0)
            {
                // Falls back to the remembered range, e.g. start 3 and length 4 saved before the
                // selection was cleared.
                start = rememberedSelectionStart;
                length = rememberedSelectionLength;
            }

            if (length <= 0)
            {
                status.Text = "Sélectionne d'abord les caractères à modifier dans le champ de texte.";
                return;
            }

            // The editor's current text is passed because the user may have typed since the runs
            // were built. If the runs no longer spell that text, ApplyRunStyle rebuilds them from
            // the element defaults, dropping earlier range styles.
            workingRuns = ApplyRunStyle(editor.Text ?? string.Empty, workingRuns, start, length, textElement, apply);
            status.Text = "Style appliqué. Tu peux sélectionner une autre portion du texte.";
        }

        // Focusable is false so clicking does not move focus away from the editor and clear its
        // selection.
        var boldButton = new Button { Content = "B", FontWeight = FontWeight.Bold, Focusable = false };
        // The toggle runs per character, so on a partly bold selection each character flips on its
        // own rather than all becoming bold.
        boldButton.Click += (_, _) => ApplyToSelection(run => run.IsBold = !run.IsBold);
        var italicButton = new Button { Content = "I", FontStyle = FontStyle.Italic, Focusable = false };
        italicButton.Click += (_, _) => ApplyToSelection(run => run.IsItalic = !run.IsItalic);
        var sizeButton = new Button { Content = "Appliquer la taille", Focusable = false };
        sizeButton.Click += (_, _) =>
        {
            // Invariant culture means "12.5" parses, while "12,5" fails and shows the range
            // message; 8 and 300 themselves are accepted.
            if (double.TryParse(sizeBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) && size >= 8 && size <= 300)
            {
                ApplyToSelection(run => run.FontSize = size);
            }
            else
            {
                status.Text = "Entre une taille comprise entre 8 et 300.";
            }
        };
        var colorButton = new Button { Content = "Appliquer la couleur", Focusable = false };
        // The colour is stored on the run in its string form.
        colorButton.Click += (_, _) => ApplyToSelection(run => run.Color = selectedColor.ToString());

        var toolbar = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        toolbar.Children.Add(boldButton);
        toolbar.Children.Add(italicButton);
        toolbar.Children.Add(sizeBox);
        toolbar.Children.Add(sizeButton);

        var ok = new Button { Content = "Appliquer et fermer", HorizontalAlignment = HorizontalAlignment.Right };
        var cancel = new Button { Content = "Annuler", HorizontalAlignment = HorizontalAlignment.Right };

        var dialog = new Window
        {
            Title = "Mise en forme du texte",
            Width = 620,
            Height = 560,
            MinWidth = 480,
            MinHeight = 420,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new ScrollViewer
            {
                Content = new StackPanel
                {
                    Margin = new Thickness(16),
                    Spacing = 12,
                    Children =
                    {
                        new TextBlock { Text = "Texte — sélectionne les caractères à mettre en forme :", FontWeight = FontWeight.SemiBold },
                        editor,
                        toolbar,
                        new TextBlock { Text = "Couleur", FontWeight = FontWeight.SemiBold },
                        colorPicker,
                        colorButton,
                        status,
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Spacing = 8,
                            Children = { cancel, ok }
                        }
                    }
                }
            }
        };

        // The value passed to Close becomes the result awaited from ShowDialog<bool>.
        ok.Click += (_, _) => dialog.Close(true);
        cancel.Click += (_, _) => dialog.Close(false);
        if (!await dialog.ShowDialog<bool>(owner))
        {
            return false;
        }

        textElement.Text = editor.Text ?? string.Empty;
        // The text may have been edited after the last style was applied, so runs are checked
        // against it once more before saving.
        textElement.TextRuns = NormalizeRuns(textElement.Text, workingRuns, textElement);
        return true;
    }

    private static List<TextRun> ApplyRunStyle(string text, List<TextRun> runs, int start, int length, TextElement defaults, Action<TextRun> apply)
    {
        // Clamping keeps the range inside the text: with 5 characters, start 7 becomes 5 and
        // length 0, so only normalisation happens; start 3 with length 10 becomes length 2.
        start = Math.Clamp(start, 0, text.Length);
        length = Math.Clamp(length, 0, text.Length - start);
        if (length == 0)
        {
            return NormalizeRuns(text, runs, defaults);
        }

        var characterRuns = new List<TextRun>(text.Length);
        // When the runs spell the text, each character keeps its run's style; otherwise every
        // character gets the element defaults.
        if (string.Concat(runs.Select(run => run.Text)) == text)
        {
            foreach (var run in runs)
            {
                foreach (var character in run.Text)
                {
                    var clone = run.Clone();
                    clone.Text = character.ToString();
                    characterRuns.Add(clone);
                }
            }
        }
        else
        {
            foreach (var character in text)
            {
                characterRuns.Add(new TextRun
                {
                    Text = character.ToString(),
                    Color = defaults.Color,
                    FontSize = defaults.FontSize,
                    IsBold = defaults.IsBold,
                    IsItalic = defaults.IsItalic
                });
            }
        }

        // Each index in the range has exactly one single-character run, so apply touches only the
        // selected characters.
        for (var i = start; i < start + length; i++)
        {
            apply(characterRuns[i]);
        }

        return MergeAdjacentRuns(characterRuns);
    }

    private static List<TextRun> NormalizeRuns(string text, List<TextRun> runs, TextElement defaults)
    {
        // Matching runs are cloned and merged; otherwise the whole text becomes one run with the
        // element defaults.
        if (string.Concat(runs.Select(run => run.Text)) == text)
        {
            return MergeAdjacentRuns(runs.Select(run => run.Clone()).ToList());
        }

        return new List<TextRun>
        {
            new TextRun { Text = text, Color = defaults.Color, FontSize = defaults.FontSize, IsBold = defaults.IsBold, IsItalic = defaults.IsItalic }
        };
    }

    /// <summary>
    /// Runs with empty text are dropped, and each run is merged into the previous result entry when
    /// colour, size, bold and italic all match. Bold "a", bold "b", plain "c" become bold "ab" and
    /// plain "c".
    /// </summary>
    private static List<TextRun> MergeAdjacentRuns(List<TextRun> runs)
    {
        var result = new List<TextRun>();
        foreach (var run in runs)
        {
            if (run.Text.Length == 0)
            {
                continue;
            }
            var last = result.LastOrDefault();
            if (last != null &&
                last.Color == run.Color &&
                last.FontSize == run.FontSize &&
                last.IsBold == run.IsBold &&
                last.IsItalic == run.IsItalic)
            {
                last.Text += run.Text;
            }
            else
            {
                // Only clones enter the result, so appending text to the last entry never changes
                // the caller's runs.
                result.Add(run.Clone());
            }
        }
        return result;
    }
}
