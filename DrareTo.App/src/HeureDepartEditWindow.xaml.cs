/*
 * Dialog bound to a HeureDepartEditViewModel that closes on CloseRequested and, once loaded,
 * focuses ChampSaisie with its text selected.
 */
using System.Windows;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class HeureDepartEditWindow : Window
{
    public HeureDepartEditWindow(HeureDepartEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };
        // Focus is set on Loaded, when the field is in the visual tree.
        Loaded += (_, _) =>
        {
            ChampSaisie.Focus();
            ChampSaisie.SelectAll();
        };
    }
}
