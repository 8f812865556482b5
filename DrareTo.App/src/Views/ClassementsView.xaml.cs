using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue des classements.
/// </summary>
public partial class ClassementsView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public ClassementsView() => InitializeComponent();
}
