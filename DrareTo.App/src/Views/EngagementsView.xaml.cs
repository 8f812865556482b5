using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using DrareTo.App.ViewModels;
using DrareTo.Domain.Entities;

namespace DrareTo.App.Views;

/// <summary>
/// Tri délégué au modèle ; double-clic sur la colonne "Internet" = bascule de la case,
/// ailleurs = modification de l'engagement.
/// </summary>
public partial class EngagementsView : UserControl
{
    public EngagementsView()
    {
        InitializeComponent();

        // The old model is unsubscribed before the new one is hooked, so a replaced model cannot
        // change this grid's selection.
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is EngagementsViewModel ancien)
            {
                ancien.SelectionARestaurer -= RestaurerSelection;
            }

            if (e.NewValue is EngagementsViewModel nouveau)
            {
                nouveau.SelectionARestaurer += RestaurerSelection;
            }
        };
    }

    /// <summary>Restaure dans la grille la sélection demandée par le modèle.</summary>
    private void RestaurerSelection(object? sender, IReadOnlyList<Engagement> items)
    {
        // On vide puis on repeuple la sélection existante de la grille.
        Grille.SelectedItems.Clear();

        foreach (var item in items)
        {
            Grille.SelectedItems.Add(item);
        }

        // On ramène la dernière ligne sélectionnée dans la vue.
        if (items.Count > 0)
        {
            // items[^1] is the last requested item, which is the one brought into view.
            Grille.ScrollIntoView(items[^1]);
        }
    }

    private void OnSorting(object sender, DataGridSortingEventArgs e)
    {
        // Cancels the grid's built-in sort, because the model reorders the list itself.
        e.Handled = true;

        // An unsorted or descending column becomes ascending, and an ascending one becomes
        // descending.
        var ascendant = e.Column.SortDirection != ListSortDirection.Ascending;

        e.Column.SortDirection = ascendant ? ListSortDirection.Ascending : ListSortDirection.Descending;

        // Clears the arrows on the other columns so only one column shows a sort direction.
        foreach (var colonne in Grille.Columns)
        {
            if (!ReferenceEquals(colonne, e.Column))
            {
                colonne.SortDirection = null;
            }
        }

        (DataContext as EngagementsViewModel)?.Trier(e.Column.SortMemberPath, ascendant);
    }

    private async void OnDoubleClic(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not EngagementsViewModel vm)
        {
            return;
        }

        var cellule = Ancetre<DataGridCell>(e.OriginalSource as DependencyObject);

        if (cellule is null)
        {
            return;
        }

        // The event is handled for every cell click, so the grid does not also react to the
        // double-click.
        e.Handled = true;

        // Colonne Internet : le double-clic bascule la case de l'engagement et enregistre.
        if (ReferenceEquals(cellule.Column, ColonneInternet)
            && cellule.DataContext is Engagement engagement)
        {
            await vm.BasculerInternetAsync(engagement);

            // Rafraîchit la case à cocher de la cellule avec le nouvel état.
            if (cellule.Content is CheckBox cb
                && cb.GetBindingExpression(ToggleButton.IsCheckedProperty) is { } binding)
            {
                // Reads the value again after the toggle, because the checkbox does not pick up
                // the change by itself here.
                binding.UpdateTarget();
            }

            return;
        }

        // Autres colonnes : modification de l'engagement.
        if (vm.ModifierCommand.CanExecute(null))
        {
            vm.ModifierCommand.Execute(null);
        }
    }

    /// <summary>Premier ancêtre de type <typeparamref name="T"/> dans l'arbre visuel, ou <c>null</c>.</summary>
    private static T? Ancetre<T>(DependencyObject? element) where T : DependencyObject
    {
        // Les éléments de texte (Run…) ne sont pas visuels : on remonte alors par l'arbre logique.
        while (element is not null and not T)
            element = element is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        return element as T;
    }
}
