namespace DrareTo.App;

using System.Windows;
using System.Windows.Controls;
using DrareTo.App.ViewModels;

/// <summary>Fenêtre de création / modification d'une course.</summary>
public partial class CourseEditWindow : Window
{
    public CourseEditWindow(CourseEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        // The event's boolean becomes the dialog result, so the caller can tell validation from
        // cancellation.
        viewModel.CloseRequested += (_, ok) =>
        {
            DialogResult = ok;
            Close();
        };
    }

    /// <summary>
    /// Fin d'édition d'une cellule du DataGrid officiels : à la validation,
    /// enregistre les officiels si la commande le permet.
    /// </summary>
    private void OfficielsCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        // Cancelled edits save nothing.
        if (e.EditAction != DataGridEditAction.Commit)
        {
            return;
        }
        if (DataContext is not CourseEditViewModel vm)
        {
            return;
        }
        // Différé : la valeur est d'abord commitée dans la grille, pour que la
        // sauvegarde capte le libellé saisi (et non l'ancien).
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            // CanExecute is checked again inside the deferred call because the state may have
            // changed since the edit ended.
            if (vm.EnregistrerOfficielsCommand.CanExecute(null))
            {
                vm.EnregistrerOfficielsCommand.Execute(null);
            }
        });
    }
}
