using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue de l'arrivée.
/// </summary>
public partial class ArriveeView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public ArriveeView() => InitializeComponent();
}
