/*
 * The editor window feeds canvas presses into the view model's selected element. It opens the
 * formatting dialog for a selected text element and refreshes that element when the dialog returns
 * true. It also toggles a single audience window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using StageFlow.Models;
using StageFlow.ViewModels;
using StageFlow.Views.Controls;

namespace StageFlow.Views;

public partial class MainWindow : Window
{
    private PresentationWindow? _presentation;

    public MainWindow()
    {
        InitializeComponent();
        SlideCanvas.ElementPressed += element => ViewModel.SelectedElement = element;
    }

    private EditorViewModel ViewModel => (EditorViewModel)DataContext!;

    private async void FormatText_Click(object? sender, RoutedEventArgs e)
    {
        if (ViewModel.SelectedElement is TextElement text && await TextFormattingDialog.ShowAsync(text, this))
            ViewModel.RefreshSelectedElement();
    }

    /// <summary>
    /// Opens the audience window, or closes it when it is open.
    /// </summary>
    private void Present_Click(object? sender, RoutedEventArgs e)
    {
        if (_presentation is not null)
        {
            _presentation.Close();
            return;
        }
        _presentation = new PresentationWindow(ViewModel);
        // Clearing the field on Closed, whether the window closes by this button or by Escape in
        // that window, lets the next click open a new one.
        _presentation.Closed += (_, _) => _presentation = null;
        _presentation.Show();
    }
}
