using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DrareTo.App.ViewModels;

namespace DrareTo.App.Views;

/// <summary>
/// Saisie de l'arrivée manuelle :
/// * Chiffre tapé dans la grille des partants = transmis au modèle pour le classement ;
/// * Sélection dans la grille des classés = transmise au modèle
///   (multi-sélection avec Ctrl/Maj) ;
/// * Double-clic sur un partant = classe ce coureur.
/// </summary>
public partial class ArriveeManuelleView : UserControl
{
    public ArriveeManuelleView() => InitializeComponent();

    private void OnPartantsTexteSaisi(object sender, TextCompositionEventArgs e)
    {
        if (DataContext is not SaisieArriveeViewModel vm)
        {
            return;
        }

        // Exactement un chiffre, sinon on laisse passer (ne jamais avaler un
        // caractère imprévu silencieusement).
        if (e.Text.Length != 1 || !char.IsAsciiDigit(e.Text[0]))
        {
            return;
        }

        // Marking the digit handled stops it from also reaching the grid's own keyboard handling.
        e.Handled = true;
        // The digit character becomes its value, e.g. '7' - '0' = 7. The task is discarded, so any
        // failure is not observed here.
        _ = vm.ClasserDossardAsync(e.Text[0] - '0', true);
    }

    private void OnClassementSelection(object sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not SaisieArriveeViewModel vm || sender is not DataGrid grille)
        {
            return;
        }

        // The whole current selection is copied on every change. An empty selection gives an empty
        // list, not null.
        vm.ClassesSelectionnees = grille.SelectedItems.OfType<ArriveeClasse>().ToList();
    }

    private void OnPartantsDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not SaisieArriveeViewModel vm)
        {
            return;
        }

        if (PartantsGrid.SelectedItem is ArriveePartant partant)
        {
            // The same entry point as typed digits, but with the flag set to false.
            _ = vm.ClasserDossardAsync(partant.Dossard, false);
        }
    }
}
