using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Saisie d'une arrivée : dossard, temps (HH:MM:SS) et place. La place suit
/// l'enchaînement normal sauf réglage manuel. Un retard en tours peut être
/// indiqué. Le temps saisi ne peut pas être inférieur à celui du vainqueur.
/// </summary>
public partial class ArriveeTempsViewModel : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CoureurAffiche))]
    private string _dossard = string.Empty;

    [ObservableProperty] private string _temps = "00:00:00";
    [ObservableProperty] private string _erreur = string.Empty;
    [ObservableProperty] private bool _avecRetard;
    [ObservableProperty] private int _toursDeRetardNb = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlaceAffichee))]
    private bool _placerManuellement;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlaceAffichee))]
    private int _place;

    private IClassementSink _sink = null!;

    public event EventHandler? CloseRequested;

    /// <summary>Demande à l'UI de focaliser le champ dossard après une
    /// validation, tant qu'il reste des partants à classer.</summary>
    public event EventHandler? FocusDossardDemande;

    /// <summary>Place effectivement utilisée : manuelle si réglée, sinon l'enchaînement normal.</summary>
    public int PlaceAffichee => PlacerManuellement ? Place : _sink?.PlaceSuivante ?? Place;

    /// <summary>Confirmation lisible du dossard saisi (nom — équipe du coureur).</summary>
    public string CoureurAffiche =>
        int.TryParse(Dossard, out int d) && _sink.PartantsParDossard.TryGetValue(d, out var c)
            ? $"{c.Coureur} — {c.Club}"
            : "—";

    /// <param name="dossard">Dossard à pré-remplir ; null = vide.</param>
    /// <param name="tempsDefaut">
    /// Temps proposé par défaut ; vide = « 00:00:00 ».
    /// </param>
    public void Init(IClassementSink sink, int? dossard, string tempsDefaut)
    {
        _sink = sink;
        // Place is seeded from the sink so that switching to manual placing starts from the normal
        // sequence.
        Place = sink.PlaceSuivante;
        PlacerManuellement = false;
        AvecRetard = false;
        ToursDeRetardNb = 1;
        Dossard = dossard?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        Temps = string.IsNullOrWhiteSpace(tempsDefaut) ? "00:00:00" : tempsDefaut;
        // PlaceAffichee depends on _sink, which raises no notification of its own.
        OnPropertyChanged(nameof(PlaceAffichee));
    }

    /// <summary>
    /// Classe le dossard saisi au temps et à la place indiqués. Ferme la
    /// fenêtre quand il ne reste plus de partants.
    /// </summary>
    [RelayCommand]
    private async Task Valider()
    {
        Erreur = string.Empty;
        if (!int.TryParse(Dossard, NumberStyles.Integer, CultureInfo.InvariantCulture, out int dos) ||
            !_sink.PartantsParDossard.ContainsKey(dos))
            return;
        TimeSpan t = ParseTemps(Temps);
        if (_sink.TempsVainqueur is { } vainqueur && t < vainqueur)
        {
            Erreur = $"Le temps ne peut pas être inférieur au vainqueur ({vainqueur:hh\\:mm\\:ss}).";
            return;
        }
        // Without a manual place, the sink's next place is read at validation time, not the value
        // shown when the dialog opened.
        int place = PlacerManuellement ? Place : _sink.PlaceSuivante;
        // A negative lap count is clamped to zero; with the box unticked the count is ignored
        // entirely.
        int retard = AvecRetard ? Math.Max(0, ToursDeRetardNb) : 0;
        // When the sink refuses the finisher, the entry stays in the fields for correction.
        if (!await _sink.ClasserAsync(dos, t, place, retard))
            return;
        Dossard = string.Empty;
        // Re-read after classing so the next entry starts at the sink's updated place.
        Place = _sink.PlaceSuivante;
        OnPropertyChanged(nameof(CoureurAffiche));
        OnPropertyChanged(nameof(PlaceAffichee));
        // The window closes once the sink's starter list is empty.
        if (_sink.PartantsParDossard.Count == 0)
            CloseRequested?.Invoke(this, EventArgs.Empty);
        else
            // Chaque validation redemande le champ dossard.
            FocusDossardDemande?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Fermer() => CloseRequested?.Invoke(this, EventArgs.Empty);

    private static TimeSpan ParseTemps(string s)
    {
        string[] p = s.Split(':');
        // A missing or non-numeric part counts as zero, so "12" parses as 12 hours and "" as
        // 00:00:00.
        int Lire(int i) => i < p.Length && int.TryParse(p[i], NumberStyles.Integer,
            CultureInfo.InvariantCulture, out int v) ? v : 0;
        // The TimeSpan constructor carries overflow, so "00:75:00" becomes 01:15:00 before the
        // winner comparison.
        return new TimeSpan(Lire(0), Lire(1), Lire(2));
    }

    /// <summary>
    /// Ne garde que les chiffres (6 au plus) et les regroupe par deux,
    /// séparés par « : ».
    /// </summary>
    private static string Masquer(string value)
    {
        // char.IsDigit also accepts non-ASCII digits, which int.TryParse in ParseTemps may then
        // reject and read as zero.
        string digits = new(value?.Where(char.IsDigit).ToArray()??[]);
        if (digits.Length > 6)
            digits = digits[..6];
        var groupes = new List<string>();
        // An odd digit count leaves a one-digit last group: "12345" gives "12:34:5".
        for (int i = 0; i < digits.Length; i += 2)
            groupes.Add(digits[i..Math.Min(i + 2, digits.Length)]);
        return string.Join(":", groupes);
    }

    partial void OnTempsChanged(string value)
    {
        string masque = Masquer(value);
        // Assigning Temps re-enters this handler with the masked text; masking an already masked
        // string yields the same string, so the second pass stops here.
        if (masque != value)
            Temps = masque;
    }
}
