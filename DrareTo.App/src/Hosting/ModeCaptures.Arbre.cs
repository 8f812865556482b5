using System.Windows;
using System.Windows.Media;

namespace DrareTo.App.Hosting;

public sealed partial class ModeCaptures
{
    /// <summary>
    /// Premier élément de type <typeparamref name="T"/> de l'arbre visuel sous
    /// <paramref name="racine"/> (parcours en profondeur), ou <c>null</c>.
    /// </summary>
    private static T? Chercher<T>(DependencyObject racine) where T : DependencyObject
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(racine); i++)
        {
            var enfant = VisualTreeHelper.GetChild(racine, i);
            if (enfant is T trouve) return trouve;
            if (Chercher<T>(enfant) is { } dessous) return dessous;
        }
        return null;
    }
}
