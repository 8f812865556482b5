/*
 * Runs a dialog that looks up a licence holder by UCI ID or licence number, shows that holder's
 * details and then adds an entry with a bib number to a course. Init must run first to set the
 * course and clear earlier state. Rechercher stores the holder it finds in _licencie, and Valider
 * refuses to save until one is stored. Feedback goes to the user through Message. The dialog's
 * result goes out through CloseRequested: true after a save, false on cancel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Engagements;
using DrareTo.Application.Licencies;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>
/// VM d'engagement par licence : recherche par UCI / n° licence,
/// aperçu des détails du licencié puis création d'un engagement avec dossard.
/// </summary>
public partial class EngagementLicenceViewModel : ObservableObject
{
    private readonly IEngagementRepository _engagements;
    private readonly ILicencieRepository _licencies;
    private int _courseId;
    /// <summary>
    /// Set only by Rechercher and cleared by Init; a failed search also sets it back to null.
    /// </summary>
    private Licencie? _licencie;

    public EngagementLicenceViewModel(IEngagementRepository engagements, ILicencieRepository licencies)
    {
        _engagements = engagements;
        _licencies = licencies;
    }

    [ObservableProperty] private int _dossard;
    [ObservableProperty] private string _terme = string.Empty;
    [ObservableProperty] private string? _transpondeur;
    [ObservableProperty] private string _informations = string.Empty;
    [ObservableProperty] private bool _trouve;
    [ObservableProperty] private string _message = string.Empty;

    /// <summary>
    /// Carries true once the entry has been saved and false when Annuler is used.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    public void Init(int courseId, int dossardDefaut)
    {
        _courseId = courseId;
        _licencie = null;
        Dossard = dossardDefaut;
        Terme = string.Empty;
        Transpondeur = null;
        Informations = string.Empty;
        Trouve = false;
        Message = "Saisissez un UCI-ID ou un n° de licence FFC, puis Rechercher.";
    }

    [RelayCommand]
    private async Task Rechercher()
    {
        if (string.IsNullOrWhiteSpace(Terme)) { Message = "Saisissez un UCI-ID ou un n° de licence."; return; }
        // Keeps only the digits, so "10 00 123" becomes "1000123"; if there are no digits at all,
        // the trimmed text is searched instead.
        var chiffres = new string(Terme.Where(char.IsDigit).ToArray());
        _licencie = await _licencies.GetByUciOuLicenceAsync(chiffres.Length > 0 ? chiffres : Terme.Trim());
        if (_licencie is null)
        {
            Trouve = false;
            Informations = string.Empty;
            Message = "Aucun licencié trouvé pour ce numéro.";
            return;
        }
        Trouve = true;
        // Club?.Nom yields an empty value in the text when the holder's club is not loaded.
        Informations = $"NOM : {_licencie.Nom}\nPrénom : {_licencie.Prenom}\nClub : {_licencie.Club?.Nom}\n" +
                       $"N° FFC : {_licencie.NumeroLicence}\nUCI Id : {_licencie.UciId}\nCatégorie : {_licencie.Categorie}";
        Message = "Licencié trouvé.";
    }

    [RelayCommand]
    private async Task Valider()
    {
        if (_licencie is null) { Message = "Recherchez d'abord un licencié."; return; }
        // A zero or negative bib is rejected before the repository is asked about duplicates.
        if (Dossard <= 0) { Message = "Dossard invalide."; return; }
        // Bibs must be unique within one course; a bib already taken stops the save with a
        // message.
        if (await _engagements.DossardExistsAsync(_courseId, Dossard))
        {
            Message = $"Le dossard {Dossard} est déjà attribué.";
            return;
        }

        // A blank transponder is saved as null and is trimmed otherwise. A blank category becomes
        // "-", the series is always "-", and Internet is set to true.
        await _engagements.AddAsync(new Engagement
        {
            CourseId = _courseId,
            LicencieId = _licencie.Id,
            Dossard = Dossard,
            NumeroTranspondeur = string.IsNullOrWhiteSpace(Transpondeur) ? null : Transpondeur.Trim(),
            Categorie = string.IsNullOrWhiteSpace(_licencie.Categorie) ? "-" : _licencie.Categorie,
            Serie = "-",
            Internet = true,
        });
        // Raised only after AddAsync completes. Every earlier check returns with a Message
        // instead, so the dialog stays open for another try.
        CloseRequested?.Invoke(this, true);
    }

    [RelayCommand]
    private void Annuler() => CloseRequested?.Invoke(this, false);
}
