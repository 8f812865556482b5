/*
 * One prize row: place, a Dossard that may be null, identity fields and a decimal Montant.
 */
namespace DrareTo.Application.Classements;

public sealed record LignePrix(int Place, int? Dossard, string Nom, string Club, string UciId, decimal Montant);
