/*
 * Window that binds a HeuresDepartViewModel as its DataContext and adds no behaviour.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class HeuresDepartWindow : Window
{
    public HeuresDepartWindow(HeuresDepartViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
