/*
 * Two-way converter for numeric fields: it shows zero as an empty box and reads an empty or
 * unparsable entry back as zero, as a double or an int depending on the binding target.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DrareTo.App.Converters;

/// <summary>Champ numérique : affiche le vide pour une valeur nulle, le nombre sinon.</summary>
public sealed class ZeroVersVideConverter : IValueConverter
{
    /// <summary>
    /// Only int and double zeros turn into an empty string; any other value shows its ToString.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        int i => i == 0 ? string.Empty : i.ToString(culture),
        double d => d == 0 ? string.Empty : d.ToString(culture),
        _ => value?.ToString() ?? string.Empty,
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var text = value as string;
        // int? and double? targets are handled like int and double.
        var typeCible = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (string.IsNullOrWhiteSpace(text))
        {
            return typeCible == typeof(double) ? 0.0 : (object)0;
        }

        if (typeCible == typeof(double))
        {
            return double.TryParse(text, NumberStyles.Any, culture, out double d) ? d : 0.0;
        }

        // Any target type other than double is parsed as an int.
        return int.TryParse(text, NumberStyles.Any, culture, out int n) ? n : 0;
    }
}
