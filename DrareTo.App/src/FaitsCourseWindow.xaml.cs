/*
 * Window that binds a FaitsCourseViewModel as its DataContext and adds no behaviour.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class FaitsCourseWindow : Window
{
    public FaitsCourseWindow(FaitsCourseViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
