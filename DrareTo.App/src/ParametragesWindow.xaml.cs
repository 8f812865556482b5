/*
 * Settings window that binds its view model and calls LoadAllAsync on it once the window has
 * loaded.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class ParametragesWindow : Window
{
    public ParametragesWindow(ParametragesViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += async (_, _) => await viewModel.LoadAllAsync();
    }
}
