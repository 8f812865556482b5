/*
 * Holds the editable fields of one race entry for a form, filled from an existing Engagement by
 * Load or cleared for a new entry by Reset. SetLicencie then copies a chosen licence holder's
 * identity into the form. The CommunityToolkit source generator turns each marked backing field
 * into a property that raises change notifications. Id and LicencieId change only through these
 * methods, and 0 stands for none.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.App.ViewModels;

/// <summary>Vue-modèle d'édition d'un engagement.</summary>
public partial class EngagementEditViewModel : ObservableObject
{
    /// <summary>
    /// Reset sets this to 0, so 0 tells a new entry apart from one filled by Load.
    /// </summary>
    public int Id { get; private set; }
    public int LicencieId { get; private set; }

    [ObservableProperty] private int _dossard;
    [ObservableProperty] private string _numeroLicence = string.Empty;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private string _prenom = string.Empty;
    [ObservableProperty] private string? _numeroTranspondeur;
    [ObservableProperty] private string? _categorie;
    [ObservableProperty] private string? _serie;
    [ObservableProperty] private bool _paye;
    [ObservableProperty] private bool _internet;
    [ObservableProperty] private StatutCoureur _statut;

    /// <summary>
    /// Enum.GetValues lists every StatutCoureur value, giving the form its full choice list for
    /// Statut.
    /// </summary>
    public IReadOnlyList<StatutCoureur> StatutsDisponibles { get; } =
        Enum.GetValues<StatutCoureur>();

    public void Load(Engagement e)
    {
        Id = e.Id; LicencieId = e.LicencieId;
        Dossard = e.Dossard;
        // When the Licencie navigation is null, the three identity fields become empty text rather
        // than null.
        NumeroLicence = e.Licencie?.NumeroLicence ?? string.Empty;
        Nom = e.Licencie?.Nom ?? string.Empty;
        Prenom = e.Licencie?.Prenom ?? string.Empty;
        NumeroTranspondeur = e.NumeroTranspondeur;
        Categorie = e.Categorie;
        Serie = e.Serie;
        Paye = e.Paye;
        Internet = e.Internet;
        Statut = e.Statut;
    }

    /// <summary>Réinitialise le formulaire pour un nouvel engagement (licencié à choisir).</summary>
    public void Reset(int dossard)
    {
        Id = 0; LicencieId = 0;
        Dossard = dossard;
        NumeroLicence = string.Empty; Nom = string.Empty; Prenom = string.Empty;
        NumeroTranspondeur = null; Categorie = null; Serie = null;
        // A new entry starts unpaid, not from the internet, and with status EnCourse.
        Paye = false; Internet = false; Statut = StatutCoureur.EnCourse;
    }

    public void SetLicencie(Licencie lic)
    {
        LicencieId = lic.Id;
        NumeroLicence = lic.NumeroLicence;
        Nom = lic.Nom; Prenom = lic.Prenom;
        // A blank category on the licence leaves the current Categorie in place, so a category
        // already loaded or typed is kept.
        if (!string.IsNullOrWhiteSpace(lic.Categorie)) Categorie = lic.Categorie;
    }

    /// <summary>
    /// Only the id is cleared; the name, licence number and category already shown stay as they
    /// were.
    /// </summary>
    public void ClearLicencie() => LicencieId = 0;
}
