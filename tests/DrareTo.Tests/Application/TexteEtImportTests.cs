using DrareTo.Application;
using DrareTo.Application.Imports;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;

namespace DrareTo.Tests.Application;

public class TexteEtImportTests
{
    [Fact]
    public void Ancienne_version_valeurs_textuelles()
    {
        // Dates must be eight digits in yyyyMMdd, with surrounding spaces trimmed. An impossible
        // day, such as 30 February, gives null.
        Assert.Equal(new DateOnly(2023, 4, 15), MappageAncienneVersion.Date(" 20230415 "));
        Assert.Null(MappageAncienneVersion.Date("20230230"));
        Assert.Null(MappageAncienneVersion.Date("2023-4-15"));
        // Times are in hundredths of a second: 150 gives 1.5 s. Zero means no time and gives null.
        Assert.Equal(TimeSpan.FromSeconds(1.5), MappageAncienneVersion.Temps("150"));
        Assert.Null(MappageAncienneVersion.Temps("0"));
        // Both decimal separators are accepted, and the fraction is cut off, not rounded: "2,9"
        // gives 2.
        Assert.Equal(1, MappageAncienneVersion.Entier("1.00"));
        Assert.Equal(2, MappageAncienneVersion.Entier("2,9"));
        Assert.Null(MappageAncienneVersion.Entier("x"));
        Assert.Equal(12.5, MappageAncienneVersion.Reel("12,5"));
        Assert.Equal(7.50m, MappageAncienneVersion.Montant(" 7,50"));
        Assert.True(MappageAncienneVersion.Booleen("VRAI"));
        Assert.False(MappageAncienneVersion.Booleen("0"));
        // Spaces and dashes are stripped from licence numbers.
        Assert.Equal("AB1234", MappageAncienneVersion.NumeroLicence("AB 12-34"));
        Assert.Null(MappageAncienneVersion.Texte("  "));
    }

    [Fact]
    public void Ancienne_version_type_format_et_statut()
    {
        Assert.Equal(FormatCourse.ContreLaMontre, MappageAncienneVersion.Format("3.00"));
        Assert.Equal(FormatCourse.EnLigne, MappageAncienneVersion.Format("2"));
        Assert.Equal(TypeCourse.Route, MappageAncienneVersion.TypeCourse("3"));
        // A false first argument gives NonPartant whatever follows. After that, each true flag
        // wins over the later ones, and the final number chooses between EnCourse (0) and Classe.
        Assert.Equal(StatutCoureur.NonPartant, MappageAncienneVersion.Statut(false, true, true, true, 1));
        Assert.Equal(StatutCoureur.Abandon, MappageAncienneVersion.Statut(true, true, true, true, 1));
        Assert.Equal(StatutCoureur.HorsCourse, MappageAncienneVersion.Statut(true, false, true, true, 1));
        Assert.Equal(StatutCoureur.HorsDelais, MappageAncienneVersion.Statut(true, false, false, true, 1));
        Assert.Equal(StatutCoureur.Classe, MappageAncienneVersion.Statut(true, false, false, false, 1));
        Assert.Equal(StatutCoureur.EnCourse, MappageAncienneVersion.Statut(true, false, false, false, 0));
    }

    [Fact]
    public void Ancienne_version_texte_depuis_rtf()
    {
        // The font table is dropped. \par becomes Environment.NewLine, \tab becomes a tab, and
        // escaped braces are kept as text.
        Assert.Equal($"Caf\u00e9 \u20ac{Environment.NewLine}Cr\u00e8me\tx {{1}}",
            MappageAncienneVersion.TexteDepuisRtf(@"{\rtf1{\fonttbl{\f0 Arial;}}Caf\'e9 \'80\par Cr\'e8me\tab x \{1\}}"));
        // Text without an RTF header is returned trimmed.
        Assert.Equal("brut", MappageAncienneVersion.TexteDepuisRtf(" brut "));
        // A document whose only content sits in the info group gives null, not an empty string.
        Assert.Null(MappageAncienneVersion.TexteDepuisRtf(@"{\rtf1{\info{\title T}}}"));
        // Destinations marked \* are skipped along with their content.
        Assert.Equal("Texte", MappageAncienneVersion.TexteDepuisRtf(@"{\rtf1{\*\generator Riched20 10.0;}Texte}"));
    }

    [Fact]
    public void Cle_de_comparaison()
    {
        // The key is lowercased, stripped of accents, trimmed, and has inner runs of spaces
        // collapsed.
        Assert.Equal("categorie elite 2", NormalisationTexte.Cle("  Catégorie   ÉLITE 2 "));
        Assert.Equal("", NormalisationTexte.Cle(null));
    }

    [Fact]
    public void Abreviations_du_referentiel()
    {
        // A blank Abrev1 falls back to Abrev2. An entry with no abbreviation keeps its name.
        var abrev = AbreviationsReference.Construire(
        [
            new CategoriePossible { Nom = "Cadets", Abrev1 = "CAD", Abrev2 = "C" },
            new CategoriePossible { Nom = "Juniors", Abrev1 = " ", Abrev2 = "JUN" },
            new CategoriePossible { Nom = "Minimes" },
        ], [new SeriePossible { Nom = "Série 1", Abrev1 = "S1" }]);

        // Lookups go through the normalised key, so " cadets" and "serie 1" still match.
        Assert.Equal("CAD", abrev.Categorie(" cadets"));
        Assert.Equal("JUN", abrev.Categorie("Juniors"));
        Assert.Equal("Minimes", abrev.Categorie("Minimes"));
        // A name missing from the reference list is returned unchanged.
        Assert.Equal("Elite", abrev.Categorie("Elite"));
        Assert.Null(abrev.Categorie(" "));
        Assert.Equal("CAD - S1", abrev.CategorieEtSerie("Cadets", "serie 1"));
        Assert.Equal("S1", abrev.CategorieEtSerie(null, "Série 1"));
        // With no reference list, the full names are joined with " - ".
        Assert.Equal("Cadets - Série 1", AbreviationsReference.Aucune.CategorieEtSerie("Cadets", "Série 1"));
    }

    [Fact]
    public void Casse_des_prenoms()
    {
        // Each part after a space or hyphen is capitalised, and the rest is lowercased.
        Assert.Equal("Jean-Pierre", CasseNoms.Prenom("jean-pierre"));
        Assert.Equal("Marie Claire", CasseNoms.Prenom("MARIE claire"));
        Assert.Equal("Élodie", CasseNoms.Prenom(" éLODIE "));
    }
}
