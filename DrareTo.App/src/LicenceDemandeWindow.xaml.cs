/*
 * Modal request form that shows the workstation fingerprint. On send, it copies the trimmed field
 * values into read-only properties, which the caller reads once DialogResult is true.
 */
using System.Windows;
using DrareTo.App.Hosting;

namespace DrareTo.App;

public partial class LicenceDemandeWindow : Window
{
    public string TitulaireValeur { get; private set; } = string.Empty;
    public string EmailValeur { get; private set; } = string.Empty;
    public string TelephoneValeur { get; private set; } = string.Empty;
    public string DongleValeur { get; private set; } = string.Empty;

    public LicenceDemandeWindow()
    {
        InitializeComponent();
        MachineText.Text = MachineIdentite.Empreinte();
    }

    private void Envoyer_Click(object sender, RoutedEventArgs e)
    {
        // Only the holder is required; email, phone and dongle may be left blank and are then
        // stored as empty strings after trimming.
        if (string.IsNullOrWhiteSpace(TitulaireBox.Text))
        {
            MessageBox.Show("Le titulaire est obligatoire.", "Demande d'activation",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        TitulaireValeur = TitulaireBox.Text.Trim();
        EmailValeur = EmailBox.Text.Trim();
        TelephoneValeur = TelephoneBox.Text.Trim();
        DongleValeur = DongleBox.Text.Trim();
        DialogResult = true;
    }
}
