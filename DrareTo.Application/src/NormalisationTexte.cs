using System.Globalization;
using System.Text;

namespace DrareTo.Application;

/// <summary>Clé de comparaison des libellés : insensible à la casse, aux accents et aux espaces superflues.</summary>
public static class NormalisationTexte
{
    /// <summary>Minuscule, sans accents, espaces compactées ; vide pour un texte nul ou blanc.</summary>
    public static string Cle(string? texte)
    {
        if (string.IsNullOrWhiteSpace(texte))
        {
            return string.Empty;
        }
        // FormD splits accented letters into a base letter plus a combining mark, and the marks
        // are dropped below. Example: "Catégorie" becomes "categorie".
        string normalise = texte.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        StringBuilder sb = new(normalise.Length);
        foreach (char ch in normalise)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(ch);
            }
        }
        return string.Join(' ', sb.ToString().Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }
}
