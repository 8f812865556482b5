namespace DrareTo.Application.Depart;

/// <summary>Répartition des heures de départ d'une course contre la montre.</summary>
public static class HeuresDepart
{
    /// <summary>
    /// Premier départ plus un écart constant, ce qui rend la prochaine heure visible d'un coup d'œil ; les
    /// <paramref name="derniers"/> départs, eux, sont espacés de <paramref name="ecartDerniers"/> (à défaut, de
    /// l'intervalle).
    /// </summary>
    /// <remarks>Aucune borne à 24 heures.</remarks>
    public static IReadOnlyList<TimeSpan> Attribuer(int nombre, TimeSpan premier, TimeSpan intervalle, int derniers = 0, TimeSpan ecartDerniers = default)
    {
        if (nombre <= 0) { return Array.Empty<TimeSpan>(); }
        // At least one start stays regular; the first start always follows the regular rule,
        // whatever the tail size.
        var queue = Math.Clamp(derniers, 0, nombre - 1);
        // A zero or negative gap for the last starters falls back to the regular interval.
        var ecartFinal = ecartDerniers > TimeSpan.Zero ? ecartDerniers : intervalle;
        var reguliers = nombre - queue;
        var heures = new List<TimeSpan>(nombre) { premier };
        for (var i = 1; i < nombre; i++)
        {
            // Starts with index from reguliers on are spaced by the final gap. Example: 5 riders,
            // 2 last, 1 min, 2 min gaps give 0, 1, 2, 3, 5, 7 minutes... i.e. offsets 0, 1, 2, 4,
            // 6.
            heures.Add(heures[i - 1] + (i >= reguliers ? ecartFinal : intervalle));
        }
        return heures;
    }
}
