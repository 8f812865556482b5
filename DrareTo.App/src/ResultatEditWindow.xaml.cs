/*
 * Result edit dialog: the view model's close request sets DialogResult from its flag and closes
 * the window. On load, the time field gets focus with its text selected, so typing replaces it.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class ResultatEditWindow : Window
{
    public ResultatEditWindow(ResultatEditViewModel viewModel)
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
            ChampTemps.Focus();
            ChampTemps.SelectAll();
        };
    }
}
