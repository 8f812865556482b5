using DrareTo.Domain.Enums;

namespace DrareTo.Domain.Entities;

/// <summary>
/// Course (étape). Remplace et fusionne les tables cr* (entête) + le UserRecMagElectro des bases lots.
/// </summary>
public class Course
{
    /// <summary>
    /// Course (stage) that owns categories, series, officials, entries and passes.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Code de l'épreuve FFC (ex : "RK0123"). Null hors épreuves FFC.</summary>
    public string? CodeEpreuve { get; set; }
    public string Nom { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public string? Lieu { get; set; }

    public TypeCourse Type { get; set; } = TypeCourse.Route;
    public FormatCourse Format { get; set; } = FormatCourse.EnLigne;

    public double DistanceKm { get; set; }
    public double DistanceTourKm { get; set; }
    public int NombreDeTours { get; set; }
    /// <summary>
    /// Defaults to 1 lap for time trials, unlike NombreDeTours which starts at 0.
    /// </summary>
    public int NombreDeToursClm { get; set; } = 1;
    /// <summary>
    /// Time-limit percentage; related to the HorsDelais status.
    /// </summary>
    public int DelaiPourcentage { get; set; }

    // Classement équipe (3 flags historiques fusionnés en 1 bool + ParPoints + ParTemps)
    public bool ClassementEquipe { get; set; }
    public bool ClassementEquipeParPoints { get; set; }
    public bool ClassementEquipeParTemps { get; set; }
    public int ClassementEquipeNbCoureurs { get; set; }

    // FK vers le club organisateur (remplace la colonne texte Comiteclub.NomOrganisateur)
    public int? ClubOrganisateurId { get; set; }
    /// <summary>
    /// Typed as Club although the key is named after the organiser club.
    /// </summary>
    public Club? ClubOrganisateur { get; set; }

    // FK vers GrilleDePrix (nullable : la grille de prix est optionnelle)
    public int? GrilleDePrixId { get; set; }

    // Bandeau du classement (bitmap, nullable)
    public byte[]? EnteteImage { get; set; }

    // Texte libre de l'entête du classement (communiqué + faits de course)
    public string? Communique { get; set; }
    public string? FaitsDeCourse { get; set; }

    // Collections de navigation
    public ICollection<CategorieCourse> Categories { get; set; } = [];
    public ICollection<SerieCourse> Series { get; set; } = [];
    public ICollection<Officiel> Officiels { get; set; } = [];
    public ICollection<Engagement> Engagements { get; set; } = [];
    public ICollection<Passage> Passages { get; set; } = [];
}
