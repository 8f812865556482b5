/*
 * Price edit dialog driven by its view model. The model's close request sets DialogResult from its
 * flag, and both loading and FocusPrixRequested put focus on the price box.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class PrixEditWindow : Window
{
    public PrixEditWindow(PrixEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        viewModel.CloseRequested += (_, ok) =>
        {
            // Setting DialogResult works only when the window was opened with ShowDialog.
            DialogResult = ok;
            Close();
        };

        viewModel.FocusPrixRequested += (_, _) => FocusPrix();

        Loaded += (_, _) => FocusPrix();
    }

    /// <summary>
    /// Selecting all the text means typing replaces the current price rather than appending to it.
    /// </summary>
    private void FocusPrix()
    {
        PrixBox.Focus();
        PrixBox.SelectAll();
    }
}
