using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>
/// Vue du communiqué.
/// </summary>
public partial class CommuniqueView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public CommuniqueView() => InitializeComponent();
}
