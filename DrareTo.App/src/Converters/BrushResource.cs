using System.Windows.Media;

namespace DrareTo.App.Converters;

/// <summary>Pinceau lu dans les ressources de l'application, gris à défaut.</summary>
internal static class BrushResource
{
    /// <summary>
    /// Falls back to gray when there is no running application, such as in design or test contexts,
    /// when the key is missing, or when the resource is not a Brush.
    /// </summary>
    public static Brush Get(string key)
        => System.Windows.Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;
}
