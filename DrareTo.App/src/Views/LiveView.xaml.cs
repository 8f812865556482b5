using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue du suivi en direct.
/// </summary>
public partial class LiveView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public LiveView() => InitializeComponent();
}
