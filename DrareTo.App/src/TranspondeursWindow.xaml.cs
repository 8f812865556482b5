/*
 * Window bound to its view model. The model's close request closes it and ignores the event's
 * argument, so no DialogResult is set.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class TranspondeursWindow : Window
{
    public TranspondeursWindow(TranspondeursViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        viewModel.CloseRequested += (_, _) => Close();
    }
}
