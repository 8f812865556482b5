using System.Windows;
using DrareTo.App.Hosting;
using DrareTo.App.ViewModels;

namespace DrareTo.App;

public partial class ShellWindow : Window
{
    public ShellWindow(ShellViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        
        Loaded += async (_, _) =>
        {
            // When this is off, the startup sync, welcome, tip and race opening are all skipped.
            if (!viewModel.OuvrirCourseAuDemarrage) return;

            // Runs before the dialogs below, which wait for their turn.
            viewModel.SynchroniserLicenciesAuDemarrage();

            // Accueil au démarrage : affiché tant qu'aucune licence n'est
            // activée sur ce poste, sauf si l'utilisateur a coché
            // « Ne plus afficher cette fenêtre » auparavant.
            if (!AstucesDemarrage.EstMasquee("accueil-masque.txt") && !viewModel.LicenceValide)
                await viewModel.OuvrirAccueilCommand.ExecuteAsync(null);

            // Astuce import transpondeurs : affichée au démarrage à chaque
            // ouverture, sauf si l'utilisateur a coché « Ne plus afficher ».
            if (!AstucesDemarrage.EstMasquee(AstucesDemarrage.ImportAncien))
                viewModel.OuvrirAstuceImportCommand.Execute(null);

            // Checks CanExecute so that startup never forces the command when it is unavailable.
            if (viewModel.OuvrirCourseCommand.CanExecute(null))
                viewModel.OuvrirCourseCommand.Execute(null);
        };
    }
}
