/*
 * Window that only sets the given view model as its data context, with no further code-behind
 * logic.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class PartantsWindow : Window
{
    public PartantsWindow(PartantsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
