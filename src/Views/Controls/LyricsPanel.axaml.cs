/*
 * Avalonia user control whose code-behind only loads its markup.
 */
using Avalonia.Controls;

namespace StageFlow.Views.Controls;

public partial class LyricsPanel : UserControl
{
    public LyricsPanel()
    {
        // Loads the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
