/*
 * Lets the user record, edit and delete race incidents for the session's active course. Each
 * incident is tied either to a registered rider, found by bib number, or to another person typed
 * in by name, team and UCI ID. LoadAsync builds a bib lookup from the course's entries and fills
 * the incident list. Nouveau or Modifier opens the form, and Valider checks and saves it. Saving
 * and deleting both reload the list and rewrite the course's text summary, and AnnulerEdition
 * resets the shared form state to a blank rider entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Courses;
using DrareTo.Application.Engagements;
using DrareTo.App.Hosting;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Onglet « Faits de course » : saisie des faits de la course active.
/// Le coureur est identifié par son dossard ; une autre personne est saisie
/// par son nom, son équipe et son identifiant UCI.
/// </summary>
public partial class FaitsCourseViewModel : ObservableObject, IAsyncLoad
{
    private readonly IFaitDeCourseRepository _faits;
    private readonly IEngagementRepository _engagements;
    private readonly ICourseRepository _courses;
    private readonly AppSession _session;
    /// <summary>
    /// Maps each bib number to its entry id, display name and club for the active course. It is
    /// rebuilt by LoadAsync and used both to display the rider and to validate a rider entry. If
    /// two entries share a bib, the last one read wins.
    /// </summary>
    private readonly Dictionary<int, (int EngagementId, string Nom, string Club)> _parDossard = new();

    public ObservableCollection<FaitDeCourse> Faits { get; } = new();

    [ObservableProperty]
    private FaitDeCourse? _selection;

    [ObservableProperty]
    private bool _editionActive;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EstAutre))]
    private bool _estCoureur = true;

    /// <summary>
    /// Inverse of EstCoureur for a second choice control. Setting it flips EstCoureur, whose change
    /// notification also raises this property.
    /// </summary>
    public bool EstAutre
    {
        get => !EstCoureur;
        set => EstCoureur = !value;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CoureurAffiche))]
    private int _dossard;

    [ObservableProperty]
    private string _nomAutre = string.Empty;

    [ObservableProperty]
    private string _uciIdAutre = string.Empty;

    [ObservableProperty]
    private string _equipeAutre = string.Empty;

    [ObservableProperty]
    private bool _penalite;

    [ObservableProperty]
    private string _fait = string.Empty;

    [ObservableProperty]
    private string _message = string.Empty;

    /// <summary>
    /// Id of the incident being edited, or 0 when creating one. It is passed as the Id to
    /// SaveAsync.
    /// </summary>
    private int _faitEnCoursId;

    public FaitsCourseViewModel(
        IFaitDeCourseRepository faits,
        IEngagementRepository engagements,
        ICourseRepository courses,
        AppSession session)
    {
        _faits = faits;
        _engagements = engagements;
        _courses = courses;
        _session = session;
    }

    /// <summary>
    /// A bib mapped to name N and club C shows "N — C". Bib 0 or any unmapped bib shows the
    /// unknown-bib text.
    /// </summary>
    public string CoureurAffiche =>
        _parDossard.TryGetValue(Dossard, out var c)
            ? $"{c.Nom} — {c.Club}"
            : "(dossard inconnu)";

    public async Task LoadAsync()
    {
        // State is cleared before the course check, so having no active course leaves the tab
        // empty.
        _parDossard.Clear();
        Faits.Clear();
        AnnulerEdition();
        if (_session.ActiveCourseId <= 0)
        {
            return;
        }

        foreach (var e in await _engagements.GetByCourseAsync(_session.ActiveCourseId))
        {
            // The name is "Nom Prenom" trimmed, so an entry without a licensee gives an empty name
            // and club instead of throwing.
            _parDossard[e.Dossard] = (
                e.Id,
                $"{e.Licencie?.Nom} {e.Licencie?.Prenom}".Trim(),
                e.Licencie?.Club?.Nom ?? string.Empty);
        }

        foreach (var f in await _faits.GetByCourseAsync(_session.ActiveCourseId))
        {
            Faits.Add(f);
        }

        // The lookup changed while Dossard did not, so the displayed rider has to be refreshed
        // explicitly.
        OnPropertyChanged(nameof(CoureurAffiche));
    }

    [RelayCommand]
    private void Nouveau()
    {
        _faitEnCoursId = 0;
        EstCoureur = true;
        Dossard = 0;
        NomAutre = string.Empty;
        UciIdAutre = string.Empty;
        EquipeAutre = string.Empty;
        Penalite = false;
        Fait = string.Empty;
        EditionActive = true;
    }

    /// <summary>
    /// While a form is open, selecting another row leaves the form untouched.
    /// </summary>
    partial void OnSelectionChanged(FaitDeCourse? value)
    {
        // Hors édition, la sélection préremplit le formulaire.
        if (EditionActive || value is null)
        {
            return;
        }

        Remplir(value);
    }

    private void Remplir(FaitDeCourse f)
    {
        EstCoureur = f.EstCoureur;
        Dossard = f.Dossard ?? 0;
        NomAutre = f.EstCoureur ? string.Empty : f.NomPrenom;
        UciIdAutre = f.EstCoureur ? string.Empty : f.UciId ?? string.Empty;
        EquipeAutre = f.EstCoureur ? string.Empty : f.Equipe ?? string.Empty;
        Penalite = f.Penalite;
        Fait = f.Fait;
    }

    [RelayCommand]
    private void Modifier()
    {
        if (Selection is null)
        {
            Message = "Sélectionnez un fait.";
            return;
        }

        // Keeping the id makes Valider save over this incident instead of creating a new one.
        _faitEnCoursId = Selection.Id;
        Remplir(Selection);
        EditionActive = true;
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        if (Selection is null)
        {
            Message = "Sélectionnez un fait.";
            return;
        }

        // Deletes without confirmation, then reloads the list and the summary.
        await _faits.DeleteAsync(Selection.Id);
        await RechargerAsync();
        Message = "Fait supprimé.";
    }

    [RelayCommand]
    private async Task Valider()
    {
        int? dossard = null;
        int? engagementId = null;
        string nomPrenom;
        string? equipe;
        string? uci = null;

        // For a rider, the name and team come from the entry lookup rather than from the form. An
        // unknown bib stops here, before the incident text is checked.
        if (EstCoureur)
        {
            if (!_parDossard.TryGetValue(Dossard, out var c))
            {
                Message = $"Dossard {Dossard} inconnu dans cette course.";
                return;
            }

            dossard = Dossard;
            engagementId = c.EngagementId;
            nomPrenom = c.Nom;
            equipe = c.Club;
        }
        else
        {
            nomPrenom = NomAutre.Trim();
            equipe = EquipeAutre.Trim();
            // A blank UCI ID becomes null. The name and team are only trimmed and may be empty.
            uci = string.IsNullOrWhiteSpace(UciIdAutre) ? null : UciIdAutre.Trim();
        }

        if (string.IsNullOrWhiteSpace(Fait))
        {
            Message = "Saisissez le fait.";
            return;
        }

        await _faits.SaveAsync(new FaitDeCourse
        {
            Id = _faitEnCoursId,
            CourseId = _session.ActiveCourseId,
            EstCoureur = EstCoureur,
            Dossard = dossard,
            EngagementId = engagementId,
            NomPrenom = nomPrenom,
            Equipe = string.IsNullOrWhiteSpace(equipe) ? null : equipe,
            UciId = uci,
            Penalite = Penalite,
            Fait = Fait.Trim()
        });

        // The reload runs before the form reset. If the save or the reload throws, the form keeps
        // its values and no success message is shown.
        await RechargerAsync();
        AnnulerEdition();
        Message = "Fait enregistré.";
    }

    [RelayCommand]
    private void Annuler()
    {
        AnnulerEdition();
    }

    /// <summary>
    /// Same reset as Nouveau, except that it closes editing instead of opening it.
    /// </summary>
    private void AnnulerEdition()
    {
        _faitEnCoursId = 0;
        EditionActive = false;
        EstCoureur = true;
        Dossard = 0;
        NomAutre = string.Empty;
        UciIdAutre = string.Empty;
        EquipeAutre = string.Empty;
        Penalite = false;
        Fait = string.Empty;
    }

    /// <summary>Recharge la liste et enregistre la synthèse texte des faits
    /// de la course : un fait par ligne, dossard + nom, suivi de « [pénalité] »
    /// le cas échéant.</summary>
    private async Task RechargerAsync()
    {
        Faits.Clear();
        var liste = await _faits.GetByCourseAsync(_session.ActiveCourseId);
        foreach (var f in liste)
        {
            Faits.Add(f);
        }

        // Builds one line per incident. A rider with bib 7, name N, a penalty and text T gives
        // "Dossard 7 - N [pénalité] : T", while another person gives "N : T".
        var synthese = string.Join(
            Environment.NewLine,
            liste.Select(f =>
            {
                var nom = f.EstCoureur ? $"Dossard {f.Dossard} - {f.NomPrenom}" : f.NomPrenom;
                var penalite = f.Penalite ? " [pénalité]" : string.Empty;
                return nom + penalite + " : " + f.Fait;
            }));

        // An empty incident list is stored as null rather than as an empty string.
        await _courses.UpdateFaitsTexteAsync(
            _session.ActiveCourseId,
            string.IsNullOrWhiteSpace(synthese) ? null : synthese);
    }
}
