/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace StageFlow.Views.Controls;

public partial class RemotePanel : UserControl
{
    public RemotePanel()
    {
        // Builds the controls declared in the paired XAML.
        InitializeComponent();
    }
}
