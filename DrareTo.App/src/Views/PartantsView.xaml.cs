using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue de l'onglet "Partants".
/// </summary>
public partial class PartantsView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public PartantsView() => InitializeComponent();
}
