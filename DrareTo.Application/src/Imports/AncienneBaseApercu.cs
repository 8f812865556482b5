namespace DrareTo.Application.Imports;

/// <summary>Le résumé des courses d'une ancienne base, pour les afficher avant l'<see cref="AncienneBaseImporteur.ImporterAsync"/>.</summary>
public sealed record AncienneBaseApercu(string DossierSource, string Extraction,
    IReadOnlyList<AncienneCourseApercu> Courses, int NbTranspondeurs, int NbGrillesDePrix,
    IReadOnlyList<string> Avertissements);
