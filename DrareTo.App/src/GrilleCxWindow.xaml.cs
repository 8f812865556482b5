/*
 * Window that binds a GrilleCxViewModel as its DataContext and adds no behaviour.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class GrilleCxWindow : Window
{
    public GrilleCxWindow(GrilleCxViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
