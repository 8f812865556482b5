using System.Windows;

namespace DrareTo.App;

/// <summary>
/// Fenêtre modale de saisie d'un mot de passe masqué. Le titre et la consigne
/// sont personnalisables à l'appel.
/// </summary>
public partial class MotDePasseWindow : Window
{
    public MotDePasseWindow(string titre, string consigne)
    {
        InitializeComponent();
        Title = titre;
        Titre.Text = titre;
        Consigne.Text = consigne;
        // Focus is deferred to Loaded because the field cannot take focus before the window is
        // shown.
        Loaded += (_, _) => Champ.Focus();
    }

    /// <summary>Mot de passe saisi (valide uniquement si la fenêtre est fermée par Valider).</summary>
    public string MotDePasse => Champ.Password;

    private void OnValider(object sender, RoutedEventArgs e) => DialogResult = true;
}
