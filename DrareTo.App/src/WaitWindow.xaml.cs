using System.Windows;

namespace DrareTo.App;

/// <summary>
/// Fenêtre "Veuillez patienter", affichée pendant une opération longue
/// (import massif, sauvegarde lourde…).
/// </summary>
public partial class WaitWindow : Window
{
    /// <summary>
    /// The message is set once at construction and does not change while the window is open.
    /// </summary>
    public WaitWindow(string message)
    {
        InitializeComponent();
        MessageText.Text = message;
    }
}
