namespace DrareTo.App;

using System.Windows;

/// <summary>
/// Fenêtre des options CyclO-Cross.
/// </summary>
public partial class CycloCrossWindow : Window
{
    public CycloCrossWindow(ViewModels.CycloCrossViewModel viewModel, Window? reference)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Couvre à peu près la zone de la fenêtre de référence (95 %) et la centre dessus.
        Loaded += (_, _) =>
        {
            // Without a reference window the size and position from the XAML are kept.
            if (reference is null)
            {
                return;
            }
            // Uses ActualWidth/ActualHeight, measured after layout. Example: a 1000×800 reference
            // gives a 950×760 window offset by 25 and 20.
            Width = reference.ActualWidth * 0.95;
            Height = reference.ActualHeight * 0.95;
            Left = reference.Left + (reference.ActualWidth - Width) / 2;
            Top = reference.Top + (reference.ActualHeight - Height) / 2;
        };
    }
}
