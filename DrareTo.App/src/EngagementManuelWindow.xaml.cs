using System.Windows;
using System.Windows.Controls;
using DrareTo.App.ViewModels;
using DrareTo.Application;

namespace DrareTo.App;

public partial class EngagementManuelWindow : Window
{
    public EngagementManuelWindow(EngagementManuelViewModel viewModel)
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
            // Focus dans le nom en saisie d'un nouveau coureur.
            if (viewModel.EstNouveau)
            {
                NomBox.Focus();
                NomBox.SelectAll();
            }
        };
        // BeginInvoke defers focus until the binding updates from the reset form have run.
        // Otherwise the focus could land on stale content.
        viewModel.PretPourSuivant += (_, _) =>
            Dispatcher.BeginInvoke(() =>
            {
                NomBox.Focus();
                NomBox.SelectAll();
            });
        // Runs for every close path, including the title-bar button, so a registered entry still
        // reports true to the caller.
        Closing += (_, _) =>
        {
            // Une saisie a déjà été enregistrée : elle est conservée, même
            // en fermant la fenêtre sans valider.
            if (viewModel.AEnregistre && DialogResult != true)
                DialogResult = true;
        };
    }

    /// <summary>
    /// First-name casing is applied on leaving the field, not on each keystroke.
    /// </summary>
    private void OnPrenomLostFocus(object sender, RoutedEventArgs e)
    {
        if (DataContext is EngagementManuelViewModel vm)
            vm.Prenom = CasseNoms.Prenom(vm.Prenom);
    }

    private void OnClubSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Le choix d'une ligne de la liste devient le club de l'engagement.
        if (DataContext is EngagementManuelViewModel vm
            && sender is ComboBox combo
            && combo.SelectedItem is string club)
            vm.Club = club;
    }
}
