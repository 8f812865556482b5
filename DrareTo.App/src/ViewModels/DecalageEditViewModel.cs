using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Éditeur de décalage de départ, exprimé en secondes signées.
///
/// Le signe est volontairement séparé des chiffres : la durée reste saisie au format
/// <c>hh:mm:ss</c>, tandis que <see cref="Resultat"/> porte toujours la valeur signée réelle.
/// </summary>
public partial class DecalageEditViewModel : ObservableObject
{
    [ObservableProperty]
    private string _saisie = "00:00:00";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SigneTexte))]
    [NotifyPropertyChangedFor(nameof(Apercu))]
    private bool _negatif;

    [ObservableProperty]
    private string _titre = "Décalage de départ";

    [ObservableProperty]
    private string _libelle = "Décalage (hh:mm:ss)";

    /// <summary>Demande la fermeture de la fenêtre, validée (true, OK) ou annulée (false, Annuler).</summary>
    public event EventHandler<bool>? CloseRequested;

    /// <summary>"Positif (+)" ou "Négatif (−)" — affiché sur le bouton de signe.</summary>
    public string SigneTexte => Negatif ? "Négatif (−)" : "Positif (+)";

    /// <summary>Décalage résultant, formaté humainement (ex. "-02h30'00\"").</summary>
    public string Apercu => DepartViewModel.FormatDecalage(Resultat);

    /// <summary>Décalage résultant, en secondes signées.</summary>
    public int Resultat => (Negatif ? -1 : 1) * CalculerSecondes();

    /// <summary>
    /// Initialise l'éditeur avec la valeur courante. <paramref name="titre"/> et
    /// <paramref name="libelle"/> permettent de réutiliser la fenêtre ailleurs
    /// qu'avec les libellés par défaut ; passer <see langword="null"/> conserve
    /// la valeur déjà fixée.
    /// </summary>
    public void Init(int secondes, string? titre = null, string? libelle = null)
    {
        if (titre is not null)
        {
            Titre = titre;
        }

        if (libelle is not null)
        {
            Libelle = libelle;
        }

        // Zero has no sign, so a zero value always opens in the positive state; the sign button
        // can still flip it before validation.
        Negatif = secondes < 0; // un zéro reste positif
        var a = Math.Abs(secondes);
        // Hours are not capped at 24: 90061 seconds gives "25:01:01"; a value of 100 hours or more
        // gives three hour digits, which the mask then re-splits.
        Saisie = string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}",
            a / 3600, a % 3600 / 60, a % 60);
    }

    [RelayCommand]
    private void BasculerSigne() => Negatif = !Negatif;

    [RelayCommand]
    private void Valider() => CloseRequested?.Invoke(this, true);

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    /// <summary>
    /// Convertit la saisie <c>hh:mm:ss</c> en secondes non signées.
    /// Un champ absent ou illisible vaut 0.
    /// </summary>
    private int CalculerSecondes()
    {
        var parts = Saisie.Split(':');
        // A missing or unparsable field counts as 0, so "01:3" reads as 1 h 3 min and an empty
        // entry gives 0 seconds.
        int Lire(int i) => i < parts.Length && int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        return Lire(0) * 3600 + Lire(1) * 60 + Lire(2);
    }

    /// <summary>
    /// Ne conserve que les chiffres (six au plus) et les regroupe deux par deux,
    /// séparés par ':', à la manière d'un masque hh:mm:ss.
    /// </summary>
    private static string Masquer(string value)
    {
        // The mask drops every non-digit, including a typed sign, so the sign can only come from
        // Negatif; null becomes an empty string.
        var digits = new string((value ?? string.Empty).Where(char.IsDigit).ToArray());
        if (digits.Length > 6)
        {
            digits = digits[..6];
        }

        var parts = new List<string>();
        for (var i = 0; i < digits.Length; i += 2)
        {
            // An odd digit count leaves a one-digit last group: "12345" becomes "12:34:5", read as
            // 12 h 34 min 5 s.
            parts.Add(digits.Substring(i, Math.Min(2, digits.Length - i)));
        }

        return string.Join(":", parts);
    }

    partial void OnSaisieChanged(string value)
    {
        var masquee = Masquer(value);
        // Assigning the masked text re-enters this handler once, with text that is already masked,
        // and that second pass refreshes Apercu; returning here avoids a duplicate notification.
        if (masquee != value)
        {
            Saisie = masquee;
            return;
        }

        OnPropertyChanged(nameof(Apercu));
    }
}
