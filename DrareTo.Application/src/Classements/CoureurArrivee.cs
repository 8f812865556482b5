/*
 * Immutable finisher data: identity, laps completed, time, status and arrival order; UciId
 * defaults to null when omitted.
 */
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Classements;

public sealed record CoureurArrivee(int EngagementId, int Dossard, string Nom, string Club, string Categorie, string Serie, int Tours, TimeSpan Temps, StatutCoureur Statut, int OrdreArrivee, string? UciId = null);
