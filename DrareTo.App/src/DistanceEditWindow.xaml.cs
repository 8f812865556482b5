/*
 * Dialog bound to a DistanceEditViewModel, closing when the view model raises CloseRequested.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class DistanceEditWindow : Window
{
    public DistanceEditWindow(DistanceEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, ok) =>
        {
            // WPF accepts a DialogResult only when the window was opened with ShowDialog, so this
            // dialog must be shown modally.
            DialogResult = ok;
            Close();
        };
        // Selecting all on load lets the first keystroke replace the current value.
        Loaded += (_, _) =>
        {
            ChampSaisie.Focus();
            ChampSaisie.SelectAll();
        };
    }
}
