/*
 * Edits one runner's start time as text. Init fills the field, and every change to Saisie passes
 * through HeurePrecise.Masquer. Valider parses the text and closes with true, leaving the time in
 * Resultat. Annuler closes with false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Depart;

namespace DrareTo.App.ViewModels;

/// <summary>Saisie de l'heure de départ d'un coureur.</summary>
public partial class HeureDepartEditViewModel : ObservableObject
{
    [ObservableProperty] private string _coureur = string.Empty;
    [ObservableProperty] private string _saisie = string.Empty;
    [ObservableProperty] private string _erreur = string.Empty;

    public event EventHandler<bool>? CloseRequested;

    public TimeSpan? Resultat { get; private set; }

    public void Init(string coureur, TimeSpan? heureActuelle)
    {
        Coureur = coureur;
        // A time with whole seconds is shown as hh:mm:ss. A time with milliseconds uses
        // HeurePrecise.Formater instead.
        Saisie = heureActuelle is null
            ? string.Empty
            : heureActuelle.Value.Milliseconds == 0
                ? heureActuelle.Value.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture)
                : HeurePrecise.Formater(heureActuelle.Value);
    }

    [RelayCommand]
    private void Valider()
    {
        if (!HeurePrecise.TryAnalyser(Saisie, out var t))
        {
            Erreur = "Heure invalide (HH:MM:SS).";
            return;
        }
        // Resultat is set only after a successful parse.
        Resultat = t;
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);

    partial void OnSaisieChanged(string value)
    {
        var masquee = HeurePrecise.Masquer(value);
        // Assigning the masked text runs this handler again; the error is cleared only when
        // Masquer leaves the text unchanged.
        if (masquee != value) Saisie = masquee;
        else Erreur = string.Empty;
    }
}
