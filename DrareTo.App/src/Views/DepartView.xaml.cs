/*
 * Double-clicking a row in the series grid or the categories grid asks the model to edit that
 * row's distance or offset. Which edit runs depends on the header of the column that holds the
 * clicked cell. A click on any other column, or outside a cell, does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DrareTo.App.ViewModels;

namespace DrareTo.App.Views;

/// <summary>
/// Vue de l'onglet "Départ" — double-clic sur une cellule Distance/Décalage = saisie
/// de la valeur.
/// </summary>
public partial class DepartView : UserControl
{
    public DepartView() => InitializeComponent();

    private void OnSeriesDoubleClick(object sender, MouseButtonEventArgs e) =>
        OuvrirSaisie(e, GrilleSeries.SelectedItem as GroupeRow);

    private void OnCategoriesDoubleClick(object sender, MouseButtonEventArgs e) =>
        OuvrirSaisie(e, GrilleCategories.SelectedItem as GroupeRow);

    private void OuvrirSaisie(MouseButtonEventArgs e, GroupeRow? row)
    {
        if (DataContext is not DepartViewModel vm || row is null)
        {
            return;
        }

        var entete = HeaderColonne(e.OriginalSource as DependencyObject);

        // Matching uses the exact header text, so renaming a header in the XAML silently turns its
        // edit off.
        switch (entete)
        {
            case "Distance (km)":
                vm.EditerDistanceAsync(row);
                break;
            case "Décalage":
                vm.EditerDecalageAsync(row);
                break;
        }
    }

    private static string? HeaderColonne(DependencyObject? source)
    {
        // Walks up the visual parents to the first DataGridCell, or ends with null at the root
        // when the click was not inside a cell.
        while (source is not null and not DataGridCell)
        {
            source = VisualTreeHelper.GetParent(source);
        }

        return (source as DataGridCell)?.Column?.Header as string;
    }
}
