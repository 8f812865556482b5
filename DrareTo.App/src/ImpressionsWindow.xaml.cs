/*
 * Window that binds an ImpressionsViewModel as its DataContext and adds no behaviour.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class ImpressionsWindow : Window
{
    public ImpressionsWindow(ImpressionsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
