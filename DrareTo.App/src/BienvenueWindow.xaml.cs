namespace DrareTo.App;

using System.Windows;
using DrareTo.App.Hosting;

/// <summary>
/// Message d'accueil affiché au premier démarrage. Propose d'activer la licence
/// (si elle ne l'est pas) ou de demander un code d'activation. Vue pure : toutes
/// les entrées passent par le constructeur.
/// </summary>
public partial class BienvenueWindow : Window
{
    public enum Suite { Aucune, DemanderLicence, ActiverLicence }

    public Suite Choix { get; private set; } = Suite.Aucune;

    /// <summary>
    /// <param name="licenceValide">vrai si le poste est déjà sous licence.</param>
    /// <param name="titulaire">nom du propriétaire de la licence (pour le message actif).</param>
    /// </summary>
    public BienvenueWindow(bool licenceValide, string titulaire)
    {
        InitializeComponent();
        // The machine fingerprint is shown in every case, so it can be quoted when requesting an
        // activation code.
        MachineText.Text = MachineIdentite.Empreinte();
        NePlusAfficherBox.IsChecked = AstucesDemarrage.EstMasquee("accueil-masque.txt");

        // Unlicensed: the activated panel stays in its default state.
        if (!licenceValide)
        {
            return;
        }

        // Poste déjà activé : affiche un message rassurant.
        PanneauActive.Visibility = Visibility.Visible;
        // An empty or blank holder name falls back to the message without a name.
        TexteActive.Text = string.IsNullOrWhiteSpace(titulaire)
            ? "✓ Ce poste est déjà activé."
            : $"✓ Ce poste est déjà activé — licence au nom de {titulaire}.";
    }

    private void Demander_Click(object sender, RoutedEventArgs e)
    {
        Fermer(Suite.DemanderLicence);
    }

    private void Activer_Click(object sender, RoutedEventArgs e)
    {
        Fermer(Suite.ActiverLicence);
    }

    private void Fermer_Click(object sender, RoutedEventArgs e)
    {
        Fermer(Suite.Aucune);
    }

    /// <summary>
    /// Every exit, including plain close, saves the "don't show again" choice; DialogResult is
    /// always true, so callers must read Choix.
    /// </summary>
    private void Fermer(Suite suite)
    {
        AstucesDemarrage.Masquer(
            "accueil-masque.txt",
            NePlusAfficherBox.IsChecked == true);
        Choix = suite;
        DialogResult = true;
        Close();
    }
}
