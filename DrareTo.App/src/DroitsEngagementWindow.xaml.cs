/*
 * Window that binds a DroitsEngagementSaisieViewModel as DataContext, with no close handling or
 * DialogResult.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class DroitsEngagementWindow : Window
{
    public DroitsEngagementWindow(DroitsEngagementSaisieViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
