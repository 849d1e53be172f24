using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace StageFlow.Views.Controls;

/// <summary>
/// Code-behind for the lyrics panel; bindings resolve at runtime (CompileBindings off).
/// </summary>
public class LyricsPanel : UserControl
{
    public LyricsPanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the XAML, leaving the control without content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
