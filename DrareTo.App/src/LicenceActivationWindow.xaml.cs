/*
 * Modal dialog that either collects a licence activation key or, when the workstation is already
 * activated, offers to revoke the licence. The caller reads the outcome after the dialog closes:
 * DialogResult, plus whichever of Cle, RevocationDemandee or DemandeDemandee the clicked button
 * handler set. Each handler sets one of these before setting DialogResult to true, which closes
 * the window.
 */
using System.Windows;
using DrareTo.App.Hosting;

namespace DrareTo.App;

public partial class LicenceActivationWindow : Window
{
    /// <summary>
    /// Licence number, kept only to name the licence in the revocation prompt.
    /// </summary>
    private readonly string? _numero;

    public string Cle { get; private set; } = string.Empty;

    /// <summary>Vrai si l'utilisateur a demandé la révocation de la licence.</summary>
    public bool RevocationDemandee { get; private set; }

    public LicenceActivationWindow(bool dejaActive = false, string? numero = null, string? titulaire = null)
    {
        InitializeComponent();
        _numero = numero;
        // The same fingerprint text goes into both panels, so it is visible in whichever mode is
        // shown.
        var poste = "Poste : " + MachineIdentite.Empreinte();
        MachineText.Text = poste;
        MachineTextActive.Text = poste;

        if (dejaActive)
        {
            // Mode « gestion de la licence » : ce poste est déjà activé.
            PanneauSaisie.Visibility = Visibility.Collapsed;
            PanneauActive.Visibility = Visibility.Visible;
            ActiverButton.Visibility = Visibility.Collapsed;
            RevoquerButton.Visibility = Visibility.Visible;
            FermerButton.Content = "Fermer";
            // Lines are added only for non-blank values, so with neither number nor holder the
            // text is just the first sentence.
            var detail = new System.Collections.Generic.List<string> { "Ce poste est déjà activé." };
            if (!string.IsNullOrWhiteSpace(numero)) detail.Add("Licence : " + numero);
            if (!string.IsNullOrWhiteSpace(titulaire)) detail.Add("Titulaire : " + titulaire);
            ActiveDetail.Text = string.Join('\n', detail);
        }
    }

    /// <summary>Vrai si l'utilisateur a cliqué sur le lien de demande de licence libre.</summary>
    public bool DemandeDemandee { get; private set; }

    private void Demander_Click(object sender, RoutedEventArgs e)
    {
        DemandeDemandee = true;
        DialogResult = true;
    }

    private void Revoquer_Click(object sender, RoutedEventArgs e)
    {
        // With no number, the prompt reads «de ce poste»; with one, it quotes the number between
        // guillemets.
        string quoi = string.IsNullOrWhiteSpace(_numero) ? "de ce poste" : $"« {_numero} »";
        if (MessageBox.Show($"Révoquer la licence {quoi} sur ce poste ?\n\n" +
                            "R-Cycling repassera immédiatement en version libre : 3 courses (hors AURA) " +
                            "et 10 engagés par course.",
                            "Révoquer la licence", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
        {
            return;
        }
        // Reached only on an explicit Yes; No is the default button, and any other answer returns
        // with the dialog still open.
        RevocationDemandee = true;
        DialogResult = true;
    }

    private void Activer_Click(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace-only key keeps the dialog open.
        if (string.IsNullOrWhiteSpace(CleBox.Text))
        {
            MessageBox.Show("Veuillez saisir une clé d'activation.", "Activation", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        // The stored key is trimmed, so " ABC " becomes "ABC".
        Cle = CleBox.Text.Trim();
        DialogResult = true;
    }
}
