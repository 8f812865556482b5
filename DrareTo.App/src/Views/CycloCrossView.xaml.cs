using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue de chronométrage cyclo-cross.
/// </summary>
public partial class CycloCrossView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public CycloCrossView() => InitializeComponent();
}
