/*
 * Builds a short 1800 Hz mono 16-bit PCM WAV tone in memory and plays it through one cached
 * SoundPlayer. Wav produces the bytes, Creer wraps and preloads them on the first Jouer call, and
 * Jouer swallows playback errors so a failed beep never interrupts the caller.
 */
using System.IO;
using System.Media;

namespace DrareTo.App.Hosting;

/// <summary>Bip sonore du dossard (puce ou saisie manuelle), généré à la volée (onde sinusoïdale).</summary>
public static class BipPassage
{
    private const int Echantillonnage = 44100;   // 44,1 kHz
    private const double FrequenceHz = 1800d;
    private const int DureeMs = 220;
    private const int FonduMs = 8;               // montée/descente pour éviter le « clic »
    private const double Amplitude = 0.9;

    /// <summary>
    /// Built once on first access; if Creer returns null, that null is cached, so later Jouer calls
    /// stay silent and never retry.
    /// </summary>
    private static readonly Lazy<SoundPlayer?> Lecteur = new(Creer);

    public static void Jouer()
    {
        try { Lecteur.Value?.Play(); }
        catch (InvalidOperationException) { }
        catch (IOException) { }
        catch (TimeoutException) { }
    }

    private static SoundPlayer? Creer()
    {
        try
        {
            var lecteur = new SoundPlayer(new MemoryStream(Wav()));
            lecteur.Load();
            return lecteur;
        }
        catch (InvalidOperationException) { return null; }
        catch (IOException) { return null; }
        catch (TimeoutException) { return null; }
    }

    private static byte[] Wav()
    {
        // Gives 9702 samples (44100 × 220 / 1000) and a 352-sample fade, because integer division
        // truncates 352.8.
        int echantillons = Echantillonnage * DureeMs / 1000;
        int fondu = Echantillonnage * FonduMs / 1000;
        using var memoire = new MemoryStream();
        using (var ecrivain = new BinaryWriter(memoire))
        {
            ecrivain.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts every byte after this field: 36 header bytes plus 2 bytes per
            // sample, here 19440.
            ecrivain.Write(36 + echantillons * 2);
            ecrivain.Write(System.Text.Encoding.ASCII.GetBytes("WAVE"));
            ecrivain.Write(System.Text.Encoding.ASCII.GetBytes("fmt "));
            ecrivain.Write(16);
            ecrivain.Write((short)1);                       // PCM
            ecrivain.Write((short)1);                       // mono
            ecrivain.Write(Echantillonnage);
            ecrivain.Write(Echantillonnage * 2);            // débit en octets/s
            ecrivain.Write((short)2);                       // bloc (octets)
            ecrivain.Write((short)16);                      // bits/échantillon
            ecrivain.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            ecrivain.Write(echantillons * 2);
            for (int i = 0; i < echantillons; i++)
            {
                // Linear fade at both ends: the factor is 0 at the first sample and reaches 1
                // after 352 samples, then mirrors this before the last sample.
                double env = Math.Min(1d, (double)Math.Min(i, echantillons - 1 - i) / fondu);
                double valeur = Amplitude * env * Math.Sin(2 * Math.PI * FrequenceHz * i / Echantillonnage);
                ecrivain.Write((short)(valeur * short.MaxValue));
            }
            ecrivain.Flush();
            return memoire.ToArray();
        }
    }
}
