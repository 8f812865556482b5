/*
 * Runs ChronelecTimingService over SimulatedDecoderTransport with 30 ms periods and checks the
 * connection and chrono lifecycle. Statuses flow while stopped but no passages do. START releases
 * passages one at a time, each next one waiting for an ACK, and STOP halts them. Connection states
 * and commands sent are queued from events and compared in order at the end.
 */
using System.Collections.Concurrent;
using System.Text;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;
using DrareTo.Timing.Service;
using DrareTo.Timing.Transport;

namespace DrareTo.Tests.Timing;

public class SimulatedChainTests
{
    /// <summary>
    /// Upper bound for every wait in this class, shared by the cancellation token and Attendre.
    /// </summary>
    private static readonly TimeSpan Limite = TimeSpan.FromSeconds(5);

    [Fact]
    public async Task Chaine_simulee_demarre_livre_un_passage_a_la_fois_et_s_arrete()
    {
        // Built as App.xaml.cs builds it, with short periods.
        var transport = new SimulatedDecoderTransport
        {
            IntervalleStatut = TimeSpan.FromMilliseconds(30),
            IntervallePassages = TimeSpan.FromMilliseconds(30),
        };
        await using var timing = new ChronelecTimingService(transport, new ChronelecFrameParser());
        var etats = new ConcurrentQueue<TimingConnectionState>();
        var commandes = new ConcurrentQueue<DecoderCommandSent>();
        var statuts = new ConcurrentQueue<StatusFrame>();
        timing.ConnectionChanged += (_, e) => etats.Enqueue(e);
        timing.CommandSent += (_, c) => commandes.Enqueue(c);
        timing.StatusUpdated += (_, s) => statuts.Enqueue(s);

        await timing.ConnectAsync();
        Assert.True(timing.IsConnected);
        Assert.True(await Attendre(() => statuts.Any(s => s.ChronoArrete)));
        // TryRead does not wait, so this only checks that the channel is empty right now.
        Assert.False(timing.Passages.TryRead(out _)); // chrono arrêté : aucun passage

        await timing.StartChronoAsync();
        using var delai = new CancellationTokenSource(Limite);
        var premier = await timing.Passages.ReadAsync(delai.Token);
        // 200 ms spans several 30 ms passage periods, enough time for a second passage to show up
        // if it did not wait for the ACK.
        await Task.Delay(200);
        Assert.False(timing.Passages.TryRead(out _)); // le suivant attend l'acquittement

        await timing.AcknowledgePassageAsync();
        var second = await timing.Passages.ReadAsync(delai.Token);
        // Passage times increase from one passage to the next.
        Assert.True(second.TempsPassage > premier.TempsPassage);

        await timing.StopChronoAsync();
        // This ACK is the fourth command expected in the final check of what was sent.
        await timing.AcknowledgePassageAsync();
        // Statuses arrive in order: once one says stopped, the next ones must too.
        statuts.Clear();
        Assert.True(await Attendre(() => statuts.Any(s => s.ChronoArrete)));
        while (statuts.TryPeek(out var s) && !s.ChronoArrete) statuts.TryDequeue(out _);
        // At least three statuses are awaited after the first stopped one, so the check below
        // covers a run of several.
        Assert.True(await Attendre(() => statuts.Count >= 3));
        Assert.False(timing.Passages.TryRead(out _));
        Assert.All(statuts, s => Assert.True(s.ChronoArrete));

        await timing.DisconnectAsync();
        Assert.False(timing.IsConnected);
        // Exactly one Connected and one Disconnected are raised, with no other state in between.
        Assert.Equal([TimingConnectionState.Connected, TimingConnectionState.Disconnected], etats);
        Assert.Equal(["START", "ACK", "STOP", "ACK"],
            commandes.Select(c => Encoding.ASCII.GetString(c.Donnees).TrimEnd(ChronelecFrameParser.Etx)));
    }

    /// <summary>
    /// Polls every 10 ms until the condition holds or Limite passes, then returns a fresh
    /// evaluation so a condition met right at the deadline still counts.
    /// </summary>
    private static async Task<bool> Attendre(Func<bool> condition)
    {
        var fin = DateTime.UtcNow + Limite;
        while (!condition() && DateTime.UtcNow < fin) await Task.Delay(10);
        return condition();
    }
}
