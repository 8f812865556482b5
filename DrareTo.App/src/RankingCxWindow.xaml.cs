/*
 * Window bound to its view model that calls ChargerServeurAsync on it once the window has loaded.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class RankingCxWindow : Window
{
    public RankingCxWindow(RankingCxViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += async (_, _) => await viewModel.ChargerServeurAsync();
    }
}
