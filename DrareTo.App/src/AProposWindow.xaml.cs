/*
 * About window. On opening it shows the current display version. Links open in the system's
 * default handler, the licence text appears in a message box, and the close button shuts the
 * window.
 */
namespace DrareTo.App;

using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

/// <summary>Fenêtre « À propos de R-Cycling ».</summary>
public partial class AProposWindow : Window
{
    public AProposWindow()
    {
        InitializeComponent();
        VersionText.Text = Hosting.VersionAffichee.Courante();
    }

    private void Fermer_Click(object sender, RoutedEventArgs e) => Close();

    private void Lien_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            // UseShellExecute = true hands the URI to the shell's default handler instead of
            // starting it as an executable. Any failure is swallowed, so a missing browser does
            // not break the dialog.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch
        {
            // navigateur indisponible : ignoré
        }

        // Set even when the launch failed, so the event stops here.
        e.Handled = true;
    }

    private void Licence_Click(object sender, RoutedEventArgs e)
    {
        MessageBox.Show(
            "R-Cycling — Licence d'utilisation\n\nCe logiciel est protégé par la loi du copyright et par les conventions internationales. Toute reproduction ou distribution non autorisée est interdite. L'utilisation du produit vaut acceptation de la licence d'utilisation.\n\n© SelriRel - info@selrirel.example",
            "Licence d'utilisation",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }
}
