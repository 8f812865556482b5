/*
 * Edits one runner's result: Init loads the current time and laps behind, every edit of the time
 * field is reshaped into hh:mm:ss digits, and Valider parses both fields, stores ResultatTemps and
 * ResultatToursDeRetard, then raises CloseRequested with true. Errors go into Erreur, which any
 * later edit clears.
 */
using System.Globalization;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

/// <summary>Édition d'un résultat : temps du dernier passage (hh:mm:ss) et tours de retard
/// éventuels (course à tours — un coureur peut finir avec un ou plusieurs tours de retard).</summary>
public partial class ResultatEditViewModel : ObservableObject
{
    /// <summary>
    /// Formatted initial time; Valider compares the input against it to tell whether the time was
    /// changed.
    /// </summary>
    private string _saisieOrigine = string.Empty;

    [ObservableProperty] private string _coureur = string.Empty;
    [ObservableProperty] private string _temps = string.Empty;
    [ObservableProperty] private string _toursDeRetard = "0";
    [ObservableProperty] private string _erreur = string.Empty;

    /// <summary>Demande fermeture (true = validé, false = annulé).</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>Temps choisi après validation ; null = aucun temps saisi.</summary>
    public TimeSpan? ResultatTemps { get; private set; }

    /// <summary>Tours de retard choisis après validation (0 = aucun retard).</summary>
    public int ResultatToursDeRetard { get; private set; }

    public void Init(string coureur, TimeSpan? temps, int toursDeRetard)
    {
        Coureur = coureur;
        _tempsOrigine = temps;
        _saisieOrigine = temps is { } t ? Formater(t) : string.Empty;
        Temps = _saisieOrigine;
        ToursDeRetard = toursDeRetard.ToString(Inv);
    }

    /// <summary>
    /// Lets an unchanged time come back exactly as loaded, including any fraction of a second that
    /// Formater drops.
    /// </summary>
    private TimeSpan? _tempsOrigine;

    [RelayCommand]
    private void Valider()
    {
        TimeSpan? resultat;
        // If there was no time and the field stays empty, the result is null instead of an error.
        if (Temps == _saisieOrigine)
        {
            resultat = _tempsOrigine;
        }
        else
        {
            if (string.IsNullOrWhiteSpace(Temps))
            {
                Erreur = "Saisissez le temps du dernier passage (hh:mm:ss).";
                return;
            }
            if (Lire(Temps) is not { } t)
            {
                Erreur = "Temps invalide (hh:mm:ss).";
                return;
            }
            resultat = t;
        }

        // NumberStyles.None admits digits only, so "-1" fails; Trim removes surrounding spaces.
        if (!int.TryParse(ToursDeRetard?.Trim(), NumberStyles.None, Inv, out var tours))
        {
            Erreur = "Nombre de tours de retard invalide (0, 1, 2…).";
            return;
        }

        ResultatTemps = resultat;
        ResultatToursDeRetard = tours;
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    /// <summary>
    /// Hours come from TotalHours, so 26 hours show as "26:00:00" instead of wrapping into days.
    /// </summary>
    private static string Formater(TimeSpan t) => $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";

    /// <summary>hh:mm:ss → TimeSpan ; null si invalide.</summary>
    private static TimeSpan? Lire(string texte)
    {
        // Minutes and seconds need exactly two digits and at most 59; hours have no upper bound,
        // so "12:34:5" fails on the seconds length.
        if (texte.Split(':') is not { Length: 3 } p
            || !int.TryParse(p[0], NumberStyles.None, Inv, out var h)
            || !int.TryParse(p[1], NumberStyles.None, Inv, out var m)
            || !int.TryParse(p[2], NumberStyles.None, Inv, out var s)
            || p[1].Length != 2 || p[2].Length != 2 || m > 59 || s > 59)
        {
            return null;
        }
        return new TimeSpan(h, m, s);
    }

    /// <summary>Met en forme la saisie : chiffres seuls, séparés par « : » (hh:mm:ss).</summary>
    private static string Masquer(string saisie)
    {
        // Keeps up to six ASCII digits and groups them by two: "1h2345" gives "12345", then
        // "12:34:5".
        var chiffres = new string((saisie ?? string.Empty).Where(char.IsAsciiDigit).ToArray());
        if (chiffres.Length > 6)
        {
            chiffres = chiffres[..6];
        }
        var groupes = new List<string>();
        for (int i = 0; i < chiffres.Length; i += 2)
        {
            groupes.Add(chiffres.Substring(i, Math.Min(2, chiffres.Length - i)));
        }
        return string.Join(":", groupes);
    }

    partial void OnTempsChanged(string value)
    {
        var masque = Masquer(value);
        // Reassigning Temps re-enters this method with the masked text, which then matches its own
        // mask and reaches the error reset.
        if (masque != value)
        {
            Temps = masque;
            return;
        }
        Erreur = string.Empty;
    }

    partial void OnToursDeRetardChanged(string value) => Erreur = string.Empty;

    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
}
