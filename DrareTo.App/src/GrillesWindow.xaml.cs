/*
 * Window bound to a GrillesViewModel that closes on CloseRequested, ignoring its argument and
 * leaving DialogResult unset.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class GrillesWindow : Window
{
    public GrillesWindow(GrillesViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, _) => Close();
    }
}
