namespace DrareTo.App;

using System.Windows;
using DrareTo.App.ViewModels;

/// <summary>
/// Affichage des décalages de départ/arrivée, sur le ViewModel de départ.
/// </summary>
public partial class DecalagesWindow : Window
{
    /// <summary>
    /// Takes the start view model directly; it has no view model of its own.
    /// </summary>
    public DecalagesWindow(DepartViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
