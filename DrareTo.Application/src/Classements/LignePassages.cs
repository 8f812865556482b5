/*
 * Per-Dossard list of lap passages, each holding a passing time and a lap time.
 */
using DrareTo.Domain.Enums;

namespace DrareTo.Application.Classements;

public sealed record TourPassage(int Tour, TimeSpan TempsPassage, TimeSpan TempsTour);

public sealed record LignePassages(int Dossard, IReadOnlyList<TourPassage> Tours);
