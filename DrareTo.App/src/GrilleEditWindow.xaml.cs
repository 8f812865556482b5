/*
 * Dialog bound to a GrilleEditViewModel; the boolean from CloseRequested becomes DialogResult
 * before the window closes.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class GrilleEditWindow : Window
{
    public GrilleEditWindow(GrilleEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };
    }
}
