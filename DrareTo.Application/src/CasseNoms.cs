namespace DrareTo.Application;

/// <summary>Casse des noms saisis.</summary>
public static class CasseNoms
{
    /// <summary>Prénom : chaque partie d'un prénom composé ou à trait d'union en capitale, le reste en minuscules.</summary>
    public static string Prenom(string prenom)
    {
        var lettres = prenom.Trim().ToLowerInvariant().ToCharArray();
        for (int i = 0; i < lettres.Length; i++)
        {
            if (i == 0 || lettres[i - 1] is ' ' or '-')
                lettres[i] = char.ToUpperInvariant(lettres[i]);
        }
        return new string(lettres);
    }
}
