using System;
using System.Windows;
using System.Windows.Controls;

using DrareTo.App.ViewModels;

namespace DrareTo.App.Views;

/// <summary>
/// Le champ Dossard prend le focus, texte sélectionné, au chargement de la vue
/// et à chaque demande du modèle.
/// </summary>
public partial class ArriveeClmView : UserControl
{
    private ArriveeClmViewModel? _modele;

    public ArriveeClmView()
    {
        InitializeComponent();

        // Unhooking the previous model first means only the current model can move the focus, and
        // a replaced model no longer holds a reference to this view.
        DataContextChanged += (_, e) =>
        {
            if (_modele is not null)
            {
                _modele.FocusDossardDemande -= RendreLeFocus;
            }

            // Any other DataContext type leaves _modele null, so no focus request is wired.
            _modele = e.NewValue as ArriveeClmViewModel;

            if (_modele is not null)
            {
                _modele.FocusDossardDemande += RendreLeFocus;
            }
        };

        // À chaque chargement de la vue, le focus revient au champ Dossard.
        Loaded += (_, _) => RendreLeFocus(this, EventArgs.Empty);
    }

    // Différé via le Dispatcher : laisse la vue se montrer/se mesurer avant le focus.
    private void RendreLeFocus(object? sender, EventArgs e) =>
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, () =>
        {
            ChampDossard.Focus();
            ChampDossard.SelectAll();
        });
}
