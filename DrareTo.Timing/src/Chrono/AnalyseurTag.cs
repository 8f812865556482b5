using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DrareTo.Timing.Chrono;

/// <summary>
/// Analyse du flux d'impulsions du CF-609 (Tag) — module pur, testable.
///
/// Chaque trame commence par le marqueur <c>TN</c> et porte le canal
/// déclenché puis l'heure au format HH MM SS suivie d'un compteur de
/// 10 ms. L'analyseur accepte aussi un horodatage HH:MM:SS[.ddd].
/// </summary>
public static class AnalyseurTag
{
    public const string Marqueur = "TN";

    /// <summary>Position des deux caractères du canal dans la trame.</summary>
    private const int PositionEntree = 13;

    /// <summary>Début de l'horodatage (HH MM SS + compteur).</summary>
    private const int PositionHeure = 16;

    /// <summary>Heure HH MM SS (6 chiffres) + compteur 10 ms (2 chiffres).</summary>
    private const int LongueurHeure = 11;

    /// <summary>Longueur minimale d'une trame exploitable.</summary>
    public const int LongueurMinimale = 27;

    /// <summary>
    /// Analyse une trame. Retourne <c>null</c> si la trame n'est pas
    /// une impulsion reconnue.
    /// </summary>
    public static ImpulsionTag? Analyser(string? trame)
    {
        // Shorter than 27 chars cannot reach the channel at 13 and the full 11-char time at 16.
        if (trame is null || trame.Length < LongueurMinimale)
        {
            return null;
        }

        if (!trame.StartsWith(Marqueur, StringComparison.Ordinal))
        {
            return null;
        }

        // Non-digit chars in the two-char channel field are dropped, so " 4" reads as 4; an
        // all-blank field fails to parse.
        if (!int.TryParse(
                new string(trame.AsSpan(PositionEntree, 2).ToArray().Where(char.IsDigit).ToArray()),
                NumberStyles.None, CultureInfo.InvariantCulture, out var entree))
        {
            return null;
        }

        var heure = LireHeure(trame[PositionHeure..]);
        return heure is null ? null : new ImpulsionTag(entree, heure.Value);
    }

    /// <summary>
    /// Lit l'heure qui suit la trame.
    /// </summary>
    private static TimeSpan? LireHeure(string texte)
    {
        // Format HH:MM:SS[.ddd], accepté en repli.
        var separee = HeureSeparee.Match(texte);
        if (separee.Success)
        {
            var heures = int.Parse(separee.Groups["h"].Value, CultureInfo.InvariantCulture);
            var minutes = int.Parse(separee.Groups["m"].Value, CultureInfo.InvariantCulture);
            var secondes = int.Parse(separee.Groups["s"].Value, CultureInfo.InvariantCulture);
            var fractions = separee.Groups["f"].Success ? separee.Groups["f"].Value : string.Empty;
            // Fraction is padded or cut to 3 digits: ".5" gives 500 ms, ".1234" gives 123 ms.
            var ms = fractions.Length == 0
                ? 0
                : int.Parse(fractions.PadRight(3, '0')[..3], CultureInfo.InvariantCulture);

            if (heures > 23 || minutes > 59 || secondes > 59)
            {
                return null;
            }

            return new TimeSpan(0, heures, minutes, secondes, ms);
        }

        // Format HH MM SS suivi des 2 chiffres du compteur 10 ms. On lit
        // les 11 premiers caractères de la zone d'heure, on retire les espaces
        // séparateurs entre les paires et on extrait les chiffres (autres
        // espaces traités comme 0).
        if (texte.Length < LongueurHeure)
        {
            return null;
        }

        var chiffres = new string(texte.AsSpan(0, LongueurHeure).ToArray()
            .Where((c, i) => i % 3 != 2 || c != ' ')
            .Select(c => c == ' ' ? '0' : c).Where(char.IsDigit).ToArray());
        if (chiffres.Length < 8)
        {
            return null;
        }

        // Les 8 derniers chiffres sont HH MM SS CC (hh mm ss + compteur 10 ms).
        chiffres = chiffres[^8..];
        var heure = int.Parse(chiffres[..2], CultureInfo.InvariantCulture);
        var minute = int.Parse(chiffres[2..4], CultureInfo.InvariantCulture);
        var seconde = int.Parse(chiffres[4..6], CultureInfo.InvariantCulture);
        var compteur = int.Parse(chiffres[6..], CultureInfo.InvariantCulture);

        if (heure > 23 || minute > 59 || seconde > 59)
        {
            return null;
        }

        // Compteur en dizaines de millisecondes (0 à 99) → résolution 10 ms.
        return new TimeSpan(0, heure, minute, seconde, compteur * 10);
    }

    /// <summary>
    /// Extrait les trames complètes d'un tampon en cours de réception
    /// TCP — les trames sont concaténées sans séparateur.
    ///
    /// On découpe le tampon sur chaque nouvelle occurrence du marqueur,
    /// ce qui reste robuste si deux impulsions arrivent dans le même
    /// paquet TCP.
    /// </summary>
    public static (IReadOnlyList<ImpulsionTag> Impulsions, string Reste) Extraire(string? tampon)
    {
        var resultat = new List<ImpulsionTag>();
        if (string.IsNullOrEmpty(tampon))
        {
            return (resultat, string.Empty);
        }

        // Bytes before the first marker are dropped as noise.
        var position = tampon.IndexOf(Marqueur, StringComparison.Ordinal);
        if (position < 0)
        {
            // The last two chars are kept in case they begin a marker split across packets.
            return (resultat, Queue(tampon));
        }

        while (position >= 0)
        {
            // The next marker ends the current frame, as frames have no separator.
            var finTrame = tampon.IndexOf(Marqueur, position + Marqueur.Length, StringComparison.Ordinal);
            var longueur = finTrame < 0 ? tampon.Length : finTrame;

            // Only the last frame can be incomplete; a short frame followed by another marker is
            // analysed and dropped if invalid.
            if (longueur - position < LongueurMinimale && finTrame < 0)
            {
                // Trame incomplète en fin de tampon : on conserve à
                // partir du marqueur et on attend la suite.
                return (resultat, tampon[position..]);
            }

            var impulsion = Analyser(tampon[position..longueur]);
            if (impulsion is not null)
            {
                resultat.Add(impulsion);
            }

            if (finTrame < 0)
            {
                // Last frame is long enough and consumed, so nothing is carried over.
                return (resultat, string.Empty);
            }

            position = finTrame;
        }

        return (resultat, string.Empty);
    }

    /// <summary>
    /// Garde la queue d'un tampon dont aucun marqueur n'est visible,
    /// suffisante pour reconnaître un marqueur coupé entre deux paquets.
    /// </summary>
    private static string Queue(string tampon)
        => tampon.Length > Marqueur.Length ? tampon[^Marqueur.Length..] : tampon;

    private static readonly Regex HeureSeparee = new(
        @"^\s*(?<h>\d{1,2}):(?<m>\d{2}):(?<s>\d{2})(?:[.,](?<f>\d+))?",
        RegexOptions.CultureInvariant);
}
