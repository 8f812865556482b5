/*
 * Dialog for entering or changing an offset. It closes with the view model's reported result as
 * DialogResult. On load, the input field is focused and selected for immediate overtyping.
 */
namespace DrareTo.App;

using System.Windows;
using DrareTo.App.ViewModels;

/// <summary>Fenêtre de saisie/modification d'un décalage.</summary>
public partial class DecalageEditWindow : Window
{
    public DecalageEditWindow(DecalageEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };
        Loaded += (_, _) =>
        {
            ChampSaisie.Focus();
            ChampSaisie.SelectAll();
        };
    }
}
