/*
 * Loads the parameters view's XAML, with no logic of its own.
 */
using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>Vue des paramètres.</summary>
public partial class ParametresView : UserControl
{
    public ParametresView() => InitializeComponent();
}
