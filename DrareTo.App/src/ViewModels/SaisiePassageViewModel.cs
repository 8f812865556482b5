using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Saisie manuelle d'un temps par chaîne pure : la valeur masquée en direct
/// est la vérité ; le temps exposé est dérivé uniquement de la chaîne saisie.
/// Aucune somme de segments, aucun mélange de représentations.
/// </summary>
public partial class SaisiePassageViewModel : ObservableObject
{
    /// <summary>
    /// Masked text is the single source of truth; Resultat and Apercu are recomputed from it on
    /// every read.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Apercu))]
    private string _saisie = "00:00:00.00";

    [ObservableProperty]
    private string _coureur = string.Empty;

    public event EventHandler<bool>? CloseRequested;

    public TimeSpan Resultat => Calculer();

    public string Apercu => Resultat.ToString("hh\\:mm\\:ss\\.ff", CultureInfo.InvariantCulture);

    public void Init(TimeSpan defaut, string coureur)
    {
        Coureur = coureur;
        if (defaut < TimeSpan.Zero)
        {
            defaut = TimeSpan.Zero;
        }

        // Hours come from TotalHours so durations over a day stay in the first group, e.g. 26h05m
        // → "26:05:00.00"; hundredths are milliseconds divided by 10, truncated.
        Saisie = $"{(int)defaut.TotalHours:00}:{defaut.Minutes:00}:{defaut.Seconds:00}.{defaut.Milliseconds / 10:00}";
    }

    [RelayCommand]
    private void Valider() => CloseRequested?.Invoke(this, true);

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    private TimeSpan Calculer()
    {
        var parts = Saisie.Split(':', '.');
        int Lire(int i) => i < parts.Length && int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        // Missing or unparsable groups read as 0, so "01:2" gives 1 hour and 2 minutes, rest zero.
        return new TimeSpan(0, Lire(0), Lire(1), Lire(2), Lire(3) * 10);
    }

    private static string Masquer(string value)
    {
        // Only digits count, capped at eight: hh mm ss cc. Null or empty input yields an empty
        // string.
        var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length > 8)
        {
            digits = digits.Substring(0, 8);
        }

        var groupes = new List<string>();
        for (int i = 0; i < digits.Length; i += 2)
        {
            groupes.Add(digits.Substring(i, Math.Min(2, digits.Length - i)));
        }

        var hms = string.Join(":", groupes.Take(3));
        // The fourth pair becomes hundredths after a dot; "1234567" masks to "12:34:56.7".
        return groupes.Count <= 3 ? hms : hms + "." + groupes[3];
    }

    partial void OnSaisieChanged(string value)
    {
        var masque = Masquer(value);
        if (masque != value)
        {
            // Re-assigning re-enters this handler once; the second pass finds the value already
            // masked and stops.
            Saisie = masque;
        }
    }
}
