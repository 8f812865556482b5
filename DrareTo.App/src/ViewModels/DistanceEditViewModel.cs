using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Éditeur de distance, exprimée en kilomètres signés.
///
/// Même principe que <see cref="DecalageEditViewModel"/> : le signe est séparé des
/// chiffres (positif par défaut).
/// </summary>
public partial class DistanceEditViewModel : ObservableObject
{
    [ObservableProperty]
    private string _saisie = string.Empty; // vide = aucune distance (valeur nulle)

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SigneTexte))]
    [NotifyPropertyChangedFor(nameof(Apercu))]
    private bool _negatif;

    /// <summary>Demande la fermeture de la fenêtre, validée (true, OK) ou annulée (false, Annuler).</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>"Positif (+)" ou "Négatif (−)".</summary>
    public string SigneTexte => Negatif ? "Négatif (−)" : "Positif (+)";

    /// <summary>Aperçu lisible : "30,5 km" ou "Aucune".</summary>
    public string Apercu => DepartViewModel.FormatDistance(Resultat);

    /// <summary>Distance résultante en kilomètres signés, ou null si rien n'est saisi.</summary>
    public double? Resultat
    {
        get
        {
            var absolue = CalculerKm();
            // Math.Abs makes the sign depend only on Negatif, whatever the parsed number holds.
            return absolue is null ? null : Negatif ? -Math.Abs(absolue.Value) : Math.Abs(absolue.Value);
        }
    }

    public void Init(double? km)
    {
        // Null and zero start positive; only a strictly negative distance turns the sign on.
        Negatif = km is < 0;
        // The fr-FR format writes a comma decimal, which Nettoyer keeps and CalculerKm accepts:
        // 2.5 becomes "2,5".
        Saisie = km is null or 0 ? string.Empty : Math.Abs(km.Value).ToString("0.###", CultureInfo.GetCultureInfo("fr-FR"));
    }

    [RelayCommand]
    private void BasculerSigne() => Negatif = !Negatif;

    [RelayCommand]
    private void Valider() => CloseRequested?.Invoke(this, true);

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    /// <summary>Convertit la saisie en kilomètres non signés (accepte , ou . pour la décimale).</summary>
    private double? CalculerKm()
    {
        // The comma is swapped for a point so the invariant parser reads "30,5" as 30.5 km.
        var texte = Saisie.Replace(',', '.').Trim();
        if (texte.Length == 0)
        {
            return null;
        }

        // Text that still fails to parse becomes 0 rather than null, so it shows "Aucune" but does
        // not count as empty input.
        return double.TryParse(texte, NumberStyles.Float, CultureInfo.InvariantCulture, out var km)
            ? km
            : 0;
    }

    /// <summary>
    /// Ne conserve que les chiffres et un seul séparateur décimal (le premier
    /// rencontré, virgule ou point, rendu par une virgule).
    /// </summary>
    private static string Nettoyer(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }

        var sb = new StringBuilder(value.Length);
        var decimalPresent = false;
        foreach (var c in value)
        {
            if (char.IsDigit(c))
            {
                sb.Append(c);
            }
            else if ((c == ',' || c == '.') && !decimalPresent)
            {
                sb.Append(',');
                decimalPresent = true;
            }
        }

        return sb.ToString();
    }

    partial void OnSaisieChanged(string value)
    {
        var nettoyee = Nettoyer(value);
        // The cleaned text is assigned back, which re-enters this handler once; the second pass
        // finds nothing to change and refreshes Apercu.
        if (nettoyee != value)
        {
            Saisie = nettoyee;
            return;
        }

        OnPropertyChanged(nameof(Apercu));
    }
}
