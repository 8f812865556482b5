using System.Windows.Controls;

namespace DrareTo.App.Views;

/// <summary>Vue de gestion des courses.</summary>
public partial class CoursesView : UserControl
{
    /// <summary>
    /// Behaviour comes from the XAML and the bound model.
    /// </summary>
    public CoursesView() => InitializeComponent();
}
