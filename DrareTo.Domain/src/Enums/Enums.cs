namespace DrareTo.Domain.Enums;

/// <summary>
/// Numeric values are explicit, so reordering members does not change stored values.
/// </summary>
public enum TypeCourse { Route = 0, CycloCross = 1, VTT = 2 }

public enum FormatCourse { EnLigne = 0, ContreLaMontre = 1 }

/// <summary>
/// Statut d'un coureur sur une course. Remplace les flags booléens (Abandon, HorsCourse, NonPartant).
/// HorsDelais est ajouté pour la notion de délai par pourcentage (pas un simple booléen).
/// </summary>
public enum StatutCoureur { EnCourse = 0, Classe = 1, Abandon = 2, HorsCourse = 3, HorsDelais = 4, NonPartant = 5 }

/// <summary>
/// Inconnue is 0, so an unset loop reads as unknown.
/// </summary>
public enum TypeBoucle { Inconnue = 0, Start = 1, Box = 2 }

/// <summary>
/// Numbered roles so several motorbike commissaires or timekeepers keep distinct stored values.
/// </summary>
public enum RoleOfficiel
{
    President = 0,
    Titulaire1 = 1,
    Titulaire2 = 2,
    JugeArrivee = 3,
    CommissaireMoto1 = 4,
    CommissaireMoto2 = 5,
    CommissaireMoto3 = 6,
    Chronometreur1 = 7,
    Chronometreur2 = 8,
    InspecteurAntidopage = 9
}
