/*
 * Window bound to a LiveViewModel that, once loaded, sizes itself to 95% of a reference window and
 * centres itself over it.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class LiveDecodeurWindow : Window
{
    public LiveDecodeurWindow(LiveViewModel viewModel, Window reference)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += (_, _) =>
        {
            if (reference == null) return;
            Width = reference.ActualWidth * 0.95;
            Height = reference.ActualHeight * 0.95;
            // The offset is half the size difference: for a 1000-wide reference, Width becomes 950
            // and Left becomes reference.Left + 25.
            Left = reference.Left + (reference.ActualWidth - Width) / 2;
            Top = reference.Top + (reference.ActualHeight - Height) / 2;
        };
    }
}
