/*
 * Immutable record with value equality, in which Ordre is the only nullable field.
 */
namespace DrareTo.Application.Sync;

public sealed record CategorieDto(int Id, int? Ordre, string Nom, string Abrev1, string Abrev2, string Pays, bool EstActif);
