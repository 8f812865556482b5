/*
 * Import dialog whose grid hands sorting to an FfcImportViewModel and reselects the rows the view
 * model passes through SelectionARestaurer; CloseRequested sets DialogResult and closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class FfcImportWindow : Window
{
    public FfcImportWindow(FfcImportViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };
        viewModel.SelectionARestaurer += RestaurerSelection;
    }

    private void OnSorting(object sender, DataGridSortingEventArgs e)
    {
        // Tri confié au ViewModel : chaque clic inverse le sens de la colonne
        // (croissant au premier clic), les autres colonnes perdent leur flèche.
        e.Handled = true;
        // An unsorted or descending column gives ascending, and an ascending one flips to
        // descending.
        bool ascendant = e.Column.SortDirection != ListSortDirection.Ascending;
        e.Column.SortDirection = ascendant ? ListSortDirection.Ascending : ListSortDirection.Descending;
        foreach (DataGridColumn autre in Grille.Columns)
            if (autre != e.Column) autre.SortDirection = null;
        (DataContext as FfcImportViewModel)?.Trier(e.Column.SortMemberPath, ascendant);
    }

    /// <summary>
    /// Replaces the grid selection with the given rows and scrolls to the last one, so an empty
    /// list only clears the selection.
    /// </summary>
    private void RestaurerSelection(object? sender, IReadOnlyList<FfcImportRow> items)
    {
        Grille.SelectedItems.Clear();
        foreach (FfcImportRow row in items)
            Grille.SelectedItems.Add(row);
        if (items.Count > 0) Grille.ScrollIntoView(items[^1]);
    }
}
