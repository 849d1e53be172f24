using Avalonia.Controls;

namespace StageFlow.Views.Controls;

public partial class BiblePanel : UserControl
{
    public BiblePanel()
    {
        InitializeComponent();
    }
}
