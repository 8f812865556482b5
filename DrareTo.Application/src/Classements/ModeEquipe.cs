namespace DrareTo.Application.Classements;

public enum ModeEquipe
{
    /// <summary>
    /// Lower totals rank first.
    /// </summary>
    Points = 0,   // somme des places des N premiers du club
    /// <summary>
    /// Lower total time ranks first.
    /// </summary>
    Temps = 1,    // somme des temps (tiers équipes…)
}
