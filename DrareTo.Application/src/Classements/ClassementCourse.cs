/*
 * Bundles one race's results under its TypeCourse: Scratch lines, ParCategorie and ParSerie
 * groups, team lines and HorsClassement finishers.
 */
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Classements;

public sealed record ClassementCourse(TypeCourse Type, IReadOnlyList<LigneClassement> Scratch, IReadOnlyList<GroupeClassement> ParCategorie, IReadOnlyList<GroupeClassement> ParSerie, IReadOnlyList<LigneClassementEquipe> Equipes, IReadOnlyList<CoureurArrivee> HorsClassement);
