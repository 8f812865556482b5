using System.Windows;
using System.Windows.Input;

namespace DrareTo.App;

/// <summary>
/// Fenêtre de dialogue pour proposer la mise à jour de l'application.
/// </summary>
public partial class MiseAJourWindow : Window
{
    /// <summary>Vrai si l'utilisateur a choisi "Installer maintenant".</summary>
    public bool Installer { get; private set; }

    /// <summary>
    /// Uses Close rather than DialogResult, so callers read Installer instead of the ShowDialog
    /// return.
    /// </summary>
    public MiseAJourWindow(string versionAffichee)
    {
        InitializeComponent();
        TxtVersion.Text = versionAffichee;
    }

    private void OnInstaller(object sender, RoutedEventArgs e)
    {
        Installer = true;
        Close();
    }

    private void OnPlusTard(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Escape behaves like "later": Installer stays false.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }
}
