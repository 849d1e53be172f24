/*
 * Code-behind for a user control whose constructor only calls InitializeComponent.
 */
using Avalonia.Controls;

namespace StageFlow.Views.Controls;

public partial class ApplicationThemePanel : UserControl
{
    public ApplicationThemePanel()
    {
        InitializeComponent();
    }
}
