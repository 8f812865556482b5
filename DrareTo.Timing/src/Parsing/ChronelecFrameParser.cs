using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DrareTo.Timing.Frames;

namespace DrareTo.Timing.Parsing;

/// <summary>
/// Grammaire du décodeur et son analyseur — module pur, testable. C'est la seule définition de
/// la grammaire : transports, service, décodeur simulé et banc d'essai passent tous par ici.
///
/// Tout est en texte ASCII ; chaque trame et chaque commande se termine par ETX (0x03). Une
/// trame peut porter CR/LF avant l'ETX : ils sont ignorés. Les champs sont séparés par <c>;</c>.
///
/// Trames reçues du décodeur :
/// <code>
///   P;puce;temps;boucle;puissance;batterie ETX   passage
///   S;horloge;temps;arret;bruit ETX              statut
/// </code>
/// <list type="bullet">
/// <item><c>puce</c> : 1 à 12 caractères (chiffres, lettres, espaces de bourrage), gardés tels quels
/// hors espaces de bord ;</item>
/// <item><c>temps</c> : <c>h:mm:ss.fff</c> (heures sur 1 à 3 chiffres, millisecondes) ;</item>
/// <item><c>boucle</c> : <c>S</c> départ, <c>B</c> box, toute autre lettre boucle inconnue ;</item>
/// <item><c>puissance</c>, <c>batterie</c> : entiers, vides si non fournis ;</item>
/// <item><c>horloge</c> : heure affichée par le décodeur, texte libre sans <c>;</c> ;</item>
/// <item><c>arret</c> : <c>1</c> chrono arrêté, <c>0</c> chrono en marche ; <c>bruit</c> : entier.</item>
/// </list>
/// Toute autre trame, ou une trame P/S mal formée, donne une <see cref="UnknownFrame"/>.
///
/// Commandes envoyées au décodeur (un mot puis ETX) : <c>START</c> démarre le chrono,
/// <c>STOP</c> l'arrête, <c>ACK</c> acquitte le passage en attente (le décodeur garde un seul
/// passage en attente et n'envoie le suivant qu'après l'acquittement), <c>ETAT</c> demande un
/// statut (et fait connaître l'émetteur au décodeur).
/// </summary>
public sealed class ChronelecFrameParser
{
    /// <summary>Fin de trame et de commande.</summary>
    public const char Etx = '\u0003';

    public const char Separateur = ';';
    public const string TypePassage = "P";
    public const string TypeStatut = "S";

    public const string CommandeDemarrer = "START";
    public const string CommandeArreter = "STOP";
    public const string CommandeAcquitter = "ACK";
    public const string CommandeEtat = "ETAT";

    /// <summary>Longueur maximale d'un numéro de puce.</summary>
    public const int LongueurPuceMax = 12;

    private static readonly Regex Temps = new(
        @"^(?<h>\d{1,3}):(?<m>[0-5]\d):(?<s>[0-5]\d)\.(?<f>\d{3})$", RegexOptions.CultureInvariant);

    private static readonly Regex Puce = new(@"^[0-9A-Za-z ]{1,12}$", RegexOptions.CultureInvariant);

    /// <summary>
    /// Analyse une trame (avec ou sans son ETX). Ne retourne jamais <c>null</c> : ce qui n'est ni
    /// un passage ni un statut bien formé est une <see cref="UnknownFrame"/>.
    /// </summary>
    public DecoderFrame Analyser(string? trame)
    {
        var champs = (trame ?? string.Empty).Trim(Etx, '\r', '\n').Split(Separateur);
        return champs[0] switch
        {
            TypePassage when champs.Length == 6 => (DecoderFrame?)LirePassage(champs) ?? new UnknownFrame(),
            TypeStatut when champs.Length == 5 => (DecoderFrame?)LireStatut(champs) ?? new UnknownFrame(),
            _ => new UnknownFrame(),
        };
    }

    /// <summary>
    /// Extrait les trames complètes (texte sans l'ETX) d'un tampon de réception ; le reste
    /// inachevé est rendu pour être préfixé à la réception suivante. Une trame vide (ETX seul)
    /// est écartée.
    /// </summary>
    public (IReadOnlyList<string> Trames, string Reste) Extraire(string? tampon)
    {
        var trames = new List<string>();
        var texte = tampon ?? string.Empty;
        var debut = 0;
        int fin;
        while ((fin = texte.IndexOf(Etx, debut)) >= 0)
        {
            var trame = texte[debut..fin].Trim('\r', '\n');
            if (trame.Length > 0)
            {
                trames.Add(trame);
            }

            debut = fin + 1;
        }

        return (trames, texte[debut..]);
    }

    /// <summary>Texte d'une trame de passage ou de statut (sans l'ETX).</summary>
    public string Formater(DecoderFrame trame) => trame switch
    {
        PassageFrame p => string.Join(Separateur,
            TypePassage, p.NumeroTranspondeur, FormaterTemps(p.TempsPassage),
            p.Boucle switch { BoucleType.Start => "S", BoucleType.Box => "B", _ => "?" },
            p.PuissanceReception?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            p.NiveauBatterie?.ToString(CultureInfo.InvariantCulture) ?? string.Empty),
        StatusFrame s => string.Join(Separateur,
            TypeStatut, s.Horloge, FormaterTemps(s.TempsCourse), s.ChronoArrete ? "1" : "0",
            s.Bruit.ToString(CultureInfo.InvariantCulture)),
        _ => throw new ArgumentException("Seuls les passages et les statuts ont une forme texte.", nameof(trame)),
    };

    /// <summary>Octets émis pour une trame ou une commande : le texte ASCII suivi de l'ETX.</summary>
    public byte[] Encoder(string texte) => Encoding.ASCII.GetBytes(texte + Etx);

    /// <summary>
    /// Lit les commandes contenues dans des octets reçus par le décodeur (mots connus seulement,
    /// en majuscules).
    /// </summary>
    public IReadOnlyList<string> LireCommandes(byte[] octets)
    {
        var commandes = new List<string>();
        foreach (var mot in Extraire(Encoding.ASCII.GetString(octets)).Trames)
        {
            var commande = mot.Trim().ToUpperInvariant();
            if (commande is CommandeDemarrer or CommandeArreter or CommandeAcquitter or CommandeEtat)
            {
                commandes.Add(commande);
            }
        }

        return commandes;
    }

    private static PassageFrame? LirePassage(string[] champs)
    {
        var puce = champs[1].Trim();
        var temps = LireTemps(champs[2]);
        if (!Puce.IsMatch(puce) || temps is null || champs[3].Length != 1
            || !LireEntierOptionnel(champs[4], out var puissance)
            || !LireEntierOptionnel(champs[5], out var batterie))
        {
            return null;
        }

        return new PassageFrame
        {
            NumeroTranspondeur = puce,
            TempsPassage = temps.Value,
            Boucle = champs[3] switch { "S" => BoucleType.Start, "B" => BoucleType.Box, _ => BoucleType.Inconnue },
            PuissanceReception = puissance,
            NiveauBatterie = batterie,
        };
    }

    private static StatusFrame? LireStatut(string[] champs)
    {
        var temps = LireTemps(champs[2]);
        if (temps is null || champs[3] is not ("0" or "1")
            || !int.TryParse(champs[4], NumberStyles.None, CultureInfo.InvariantCulture, out var bruit))
        {
            return null;
        }

        return new StatusFrame
        {
            Horloge = champs[1].Trim(),
            TempsCourse = temps.Value,
            ChronoArrete = champs[3] == "1",
            Bruit = bruit,
        };
    }

    private static TimeSpan? LireTemps(string texte)
    {
        var m = Temps.Match(texte);
        if (!m.Success)
        {
            return null;
        }

        int Lire(string groupe) => int.Parse(m.Groups[groupe].Value, CultureInfo.InvariantCulture);
        return new TimeSpan(0, Lire("h"), Lire("m"), Lire("s"), Lire("f"));
    }

    private static bool LireEntierOptionnel(string texte, out int? valeur)
    {
        valeur = null;
        if (texte.Length == 0)
        {
            return true;
        }

        if (!int.TryParse(texte, NumberStyles.None, CultureInfo.InvariantCulture, out var v))
        {
            return false;
        }

        valeur = v;
        return true;
    }

    private static string FormaterTemps(TimeSpan t) => string.Create(CultureInfo.InvariantCulture,
        $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}.{t.Milliseconds:000}");
}
