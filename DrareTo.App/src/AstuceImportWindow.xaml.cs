/*
 * Startup tip about importing races from the old version. The checkbox starts from the stored
 * hidden state. Either button saves that state, records whether import was asked for, and closes.
 */
namespace DrareTo.App;

using System.Windows;
using DrareTo.App.Hosting;

/// <summary>Astuce sur l'import des courses de l'ancienne version. Le bouton principal ouvre l'import.</summary>
public partial class AstuceImportWindow : Window
{
    public bool OuvrirImport { get; private set; }

    public AstuceImportWindow()
    {
        InitializeComponent();
        NePlusAfficherBox.IsChecked = AstucesDemarrage.EstMasquee(AstucesDemarrage.ImportAncien);
    }

    private void Importer_Click(object sender, RoutedEventArgs e) => Fermer(ouvrirImport: true);

    private void Fermer_Click(object sender, RoutedEventArgs e) => Fermer(ouvrirImport: false);

    private void Fermer(bool ouvrirImport)
    {
        AstucesDemarrage.Masquer(
            AstucesDemarrage.ImportAncien,
            NePlusAfficherBox.IsChecked == true);
        OuvrirImport = ouvrirImport;
        // Both buttons give DialogResult = true. Only OuvrirImport tells the caller which one was
        // clicked.
        DialogResult = true;
        Close();
    }
}
