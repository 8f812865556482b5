/*
 * Dialog bound to an EngagementLicenceViewModel; when it raises CloseRequested, its boolean
 * becomes DialogResult and the window closes.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class EngagementLicenceWindow : Window
{
    public EngagementLicenceWindow(EngagementLicenceViewModel viewModel)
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
