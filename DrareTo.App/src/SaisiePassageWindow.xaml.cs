/*
 * Entry dialog: the view model's close request sets DialogResult from its flag and closes the
 * window. On load, the entry field gets focus with its text selected, so typing replaces it.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class SaisiePassageWindow : Window
{
    public SaisiePassageWindow(SaisiePassageViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };

        Loaded += (_, _) =>
        {
            ChampSaisie.Focus();
            ChampSaisie.SelectAll();
        };
    }
}
