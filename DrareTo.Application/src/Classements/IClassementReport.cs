using DrareTo.Application.Reporting;

namespace DrareTo.Application.Classements;

/// <summary>Document de classement : affichage et impression.</summary>
public interface IClassementReport
{
    /// <summary><paramref name="abreviations"/> : libellés courts
    /// (« PA/PP/…», « pts », « —» manquant) ; null ⇒ libellés longs (vérifiage).</summary>
    DocumentApercu Generer(EnTeteClassement entete, ClassementCourse classement,
        bool afficherTours = false, SectionsClassement sections = SectionsClassement.Tout,
        bool serieAvantCategorie = false, bool imbrique = false, bool officieux = false,
        AbreviationsReference? abreviations = null);
}
