using DrareTo.Domain.Enums;

namespace DrareTo.Domain.Entities;

/// <summary>
/// Passage d'un transpondeur sur la ligne de chronométrage.
/// Les boucles (table ProcesBoucle) sont fusionnées dans cette entité via le champ `Boucle`.
/// </summary>
public class Passage
{
    /// <summary>
    /// A pass is kept even without an engagement, so unknown transponders still reach the course.
    /// </summary>
    public int Id { get; set; }

    // FK vers Course
    public int CourseId { get; set; }
    public Course Course { get; set; } = null!;

    // FK optionnelle vers Engagement (transpondeur peut ne pas être engagé)
    public int? EngagementId { get; set; }
    public Engagement? Engagement { get; set; }

    /// <summary>
    /// Raw transponder number as read, kept even when EngagementId is null.
    /// </summary>
    public string NumeroTranspondeur { get; set; } = string.Empty;

    /// <summary>Temps de passage horographe (résolution 1/1000).</summary>
    public TimeSpan TempsPassage { get; set; }

    /// <summary>Temps de passage enregistré (peut différer du marqueur si course CX).</summary>
    public TimeSpan TempsPassageEnregistre { get; set; }

    /// <summary>Horodatage UTC de réception RTU.</summary>
    public DateTime HorodatageReception { get; set; }

    /// <summary>
    /// Lap index of this pass within the course.
    /// </summary>
    public int NumeroTour { get; set; }
    /// <summary>
    /// Inconnue is the default when the loop that saw the pass is not known.
    /// </summary>
    public TypeBoucle Boucle { get; set; } = TypeBoucle.Inconnue;

    /// <summary>
    /// Signal strength and battery level are optional because a pass may carry neither.
    /// </summary>
    public int? PuissanceReception { get; set; }
    public int? NiveauBatterie { get; set; }

    /// <summary>Vrai si ajout manuel par un officier.</summary>
    public bool Manuel { get; set; }
}
