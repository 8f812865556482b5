/*
 * Tests ChronelecFrameParser. Analyser maps a semicolon-separated frame to a PassageFrame,
 * StatusFrame or UnknownFrame, and Formater writes a frame back to text. Extraire splits a stream
 * buffer on the Etx character and keeps the incomplete remainder for the next call.
 */
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;

namespace DrareTo.Tests.Timing;

public class ChronelecFrameParserTests
{
    private const char Etx = ChronelecFrameParser.Etx;
    private readonly ChronelecFrameParser _parser = new();

    [Fact]
    public void Lit_chaque_sorte_de_trame()
    {
        // The space before the chip number and the trailing CR/LF and Etx are tolerated. B maps to
        // BoucleType.Box, and an empty battery field gives null.
        var passage = Assert.IsType<PassageFrame>(_parser.Analyser($"P; 000012345;1:02:03.045;B;87;\r\n{Etx}"));
        Assert.Equal("000012345", passage.NumeroTranspondeur);
        Assert.Equal(new TimeSpan(0, 1, 2, 3, 45), passage.TempsPassage);
        Assert.Equal(BoucleType.Box, passage.Boucle);
        Assert.Equal(87, passage.PuissanceReception);
        Assert.Null(passage.NiveauBatterie);

        // A fourth field of 1 reads as chrono stopped, and the fifth is the noise level.
        var statut = Assert.IsType<StatusFrame>(_parser.Analyser("S;14:05:09;0:00:12.500;1;7"));
        Assert.Equal("14:05:09", statut.Horloge);
        Assert.Equal(TimeSpan.FromMilliseconds(12_500), statut.TempsCourse);
        Assert.True(statut.ChronoArrete);
        Assert.Equal(7, statut.Bruit);

        Assert.IsType<UnknownFrame>(_parser.Analyser("X;quelque chose"));

        // What the simulated decoder and the stand-in write reads back the same.
        var ecrit = new PassageFrame { NumeroTranspondeur = "42", TempsPassage = TimeSpan.FromMilliseconds(3_723_004), Boucle = BoucleType.Start, NiveauBatterie = 90 };
        // Formater followed by Analyser gives an equal frame. Here 3,723,004 ms is 1:02:03.004, so
        // hours and milliseconds both round-trip.
        Assert.Equal(ecrit, _parser.Analyser(_parser.Formater(ecrit)));
    }

    [Fact]
    public void Trame_mal_formee_donne_une_trame_inconnue()
    {
        // Malformed input gives UnknownFrame in every case shown rather than an exception: missing
        // milliseconds, a 13-digit chip, a non-numeric power, a stopped flag of 2, a status with
        // four fields, and null.
        Assert.IsType<UnknownFrame>(_parser.Analyser("P;123;1:02:03;S;;"));          // sans millisecondes
        Assert.IsType<UnknownFrame>(_parser.Analyser("P;1234567890123;0:00:01.000;S;;")); // puce de 13
        Assert.IsType<UnknownFrame>(_parser.Analyser("P;123;0:00:01.000;S;fort;"));
        Assert.IsType<UnknownFrame>(_parser.Analyser("S;10:00:00;0:00:00.000;2;0"));
        Assert.IsType<UnknownFrame>(_parser.Analyser("S;10:00:00;0:00:00.000;0"));
        Assert.IsType<UnknownFrame>(_parser.Analyser(null));
    }

    [Fact]
    public void Decoupe_les_trames_et_garde_le_reste()
    {
        // Both frames come back without their Etx, and nothing remains.
        var (deux, rien) = _parser.Extraire($"S;10:00:00;0:00:00.000;1;0{Etx}P;7;0:00:01.000;S;;{Etx}");
        Assert.Equal(["S;10:00:00;0:00:00.000;1;0", "P;7;0:00:01.000;S;;"], deux);
        Assert.Equal(string.Empty, rien);

        var (aucune, reste) = _parser.Extraire("P;7;0:00:0");
        Assert.Empty(aucune);
        // The remainder from the previous call is prepended, and CR/LF before Etx still parses.
        // Text after the last Etx is returned as the new remainder.
        var (une, fin) = _parser.Extraire(reste + $"2.000;S;;\r\n{Etx}S;10");
        Assert.IsType<PassageFrame>(_parser.Analyser(Assert.Single(une)));
        Assert.Equal("S;10", fin);
    }
}
