/*
 * Records the timing service's received frames, sent commands and connection changes as
 * timestamped trace lines in an observable collection, newest first. The collection is capped, so
 * once it is full each new line pushes the oldest one off the bottom. Every change to the
 * collection goes through a helper that moves the work onto the WPF dispatcher thread when it is
 * called from another thread.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DrareTo.App.Models;
using DrareTo.Timing.Service;

namespace DrareTo.App.Hosting;

/// <summary>Log brut commandes/réponses ASCII+ETX du décodeur (animateur), en mémoire, plus récent
/// en tête, avec coupes (en bas).</summary>
public sealed class DecoderTraceLog
{
    /// <summary>
    /// With 5000 lines already present, the next insert makes 5001 and the loop removes the last,
    /// oldest line.
    /// </summary>
    private const int MaxLignes = 5000;

    public ObservableCollection<TraceLigne> Lignes { get; } = new();

    public DecoderTraceLog(ITimingService timing)
    {
        // Carriage returns and line feeds become visible symbols, so a raw frame stays on one
        // display line.
        timing.FrameReceived += (_, raw) => Ajouter(SensTrame.Rx, "Trame reçue", Nettoyer(raw));
        // Command payloads are shown as spaced two-digit uppercase hex, for example bytes 0x02 and
        // 0x41 become "02 41".
        timing.CommandSent += (_, cmd) => Ajouter(SensTrame.Tx, cmd.Nom, Hex(cmd.Donnees));
        timing.ConnectionChanged += (_, etat) =>
            Ajouter(SensTrame.Systeme, etat == TimingConnectionState.Connected ? "Connecté au décodeur" : "Déconnecté", string.Empty);
    }

    public void Effacer() => RunOnUi(() => Lignes.Clear());

    /// <summary>
    /// Inserting at index 0 keeps the newest line on top, so trimming from the end always drops the
    /// oldest.
    /// </summary>
    private void Ajouter(SensTrame sens, string libelle, string details) => RunOnUi(() =>
    {
        Lignes.Insert(0, new TraceLigne { Horodatage = DateTime.Now, Sens = sens, Libelle = libelle, Details = details });
        while (Lignes.Count > MaxLignes) Lignes.RemoveAt(Lignes.Count - 1);
    });

    private static string Nettoyer(string raw) => raw.Replace("\r", "␍").Replace("\n", "␊");

    private static string Hex(byte[] data) => string.Join(" ", data.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));

    private static void RunOnUi(Action action)
    {
        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Without an application dispatcher, or when already on its thread, the action runs at
        // once. Otherwise it is queued with BeginInvoke, so Ajouter and Effacer can return before
        // the collection changes.
        if (dispatcher is not null && !dispatcher.CheckAccess())
            dispatcher.BeginInvoke(action);
        else
            action();
    }
}
