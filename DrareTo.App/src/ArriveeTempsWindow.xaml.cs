namespace DrareTo.App;

using System.Windows;
using DrareTo.App.ViewModels;

/// <summary>
/// Fenêtre de saisie manuelle d'un temps d'arrivée.
/// L'ajout passe simplement le focus au dossard suivant.
/// </summary>
public partial class ArriveeTempsWindow : Window
{
    public ArriveeTempsWindow(ArriveeTempsViewModel viewModel, bool focusDossard = false)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Any close requested by the view model counts as a successful dialog result.
        viewModel.CloseRequested += (_, _) =>
        {
            DialogResult = true;
            Close();
        };

        // Ajoute : focus sur le champ dossard + sélection (saisie immédiate du tag).
        viewModel.FocusDossardDemande += (_, _) => Dispatcher.BeginInvoke(() =>
        {
            ChampDossard.Focus();
            ChampDossard.SelectAll();
        });

        Loaded += (_, _) =>
        {
            // With focusDossard the caret goes to the end of the existing number instead of
            // selecting the time field.
            if (focusDossard)
            {
                ChampDossard.Focus();
                ChampDossard.CaretIndex = ChampDossard.Text.Length;
            }
            else
            {
                ChampTemps.Focus();
                ChampTemps.SelectAll();
            }
        };
    }
}
