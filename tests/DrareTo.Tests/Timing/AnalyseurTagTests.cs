/*
 * Tests AnalyseurTag, which turns "TN" text frames into ImpulsionTag values (input channel, time
 * of day), and ChronoTag, which reads such frames from a TCP connection. Analyser handles a single
 * frame. Extraire scans a buffer and returns the impulses found plus the unfinished tail, which
 * the caller must prepend to the next read.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrareTo.Timing.Chrono;

namespace DrareTo.Tests.Timing;

public class AnalyseurTagTests
{
    /// <summary>Trame CF-609 : « TN », canal en 13-14, heure en 16 (HHMMSS + compteur 10 ms sur 11 caractères).</summary>
    private static string Trame(int canal, string heure) => $"TN 0001 0001 {canal,2} {heure}";

    [Fact]
    public void Une_trame()
    {
        // Worked example: "   10053012" gives 10:05:30 plus counter 12, that is 120 ms. Padding
        // spaces before the hour are accepted.
        Assert.Equal(new ImpulsionTag(4, new TimeSpan(0, 10, 5, 30, 120)), AnalyseurTag.Analyser(Trame(4, "   10053012")));
        // A single-digit hour works, and counter 07 gives 70 ms. The next line shows that spaces
        // between the fields give the same result.
        Assert.Equal(new TimeSpan(0, 9, 5, 30, 70), AnalyseurTag.Analyser(Trame(1, "    9053007"))!.Heure);
        Assert.Equal(new TimeSpan(0, 9, 5, 30, 70), AnalyseurTag.Analyser(Trame(1, " 9 05 30 07"))!.Heure);
        // A colon-separated form with a decimal fraction is also accepted: .5 becomes 500 ms.
        Assert.Equal(new TimeSpan(0, 10, 5, 30, 500), AnalyseurTag.Analyser(Trame(2, "10:05:30.5  "))!.Heure);
        // Channel 4 counts as a finish impulse.
        Assert.True(AnalyseurTag.Analyser(Trame(4, "   10053012"))!.EstArrivee);
        // Hour 25 and a seven-digit time are rejected, as is a frame not starting with TN; each
        // returns null instead of throwing.
        Assert.Null(AnalyseurTag.Analyser(Trame(4, "   25053012")));
        Assert.Null(AnalyseurTag.Analyser(Trame(4, "   1005301")));
        Assert.Null(AnalyseurTag.Analyser("XN" + Trame(4, "   10053012")[2..]));
    }

    [Fact]
    public void Deux_trames_dans_un_paquet()
    {
        // The leading CR/LF is skipped. In the second frame, counter 99 gives 990 ms. Both frames
        // are complete, so the tail is empty.
        var (impulsions, reste) = AnalyseurTag.Extraire("\r\n" + Trame(4, "   10053012") + Trame(1, "   10053199"));

        Assert.Equal([4, 1], impulsions.Select(i => i.Entree));
        Assert.Equal(new TimeSpan(0, 10, 5, 31, 990), impulsions[1].Heure);
        Assert.Equal("", reste);
    }

    [Fact]
    public void Trame_coupee_entre_deux_paquets()
    {
        var trame = Trame(4, "   10053012");
        // Noise before the marker is dropped, and the first 20 characters of the cut frame are
        // kept as the tail. Appending the rest yields exactly one impulse.
        var (rien, reste) = AnalyseurTag.Extraire("bruit" + trame[..20]);
        Assert.Empty(rien);
        Assert.Equal(trame[..20], reste);
        Assert.Single(AnalyseurTag.Extraire(reste + trame[20..]).Impulsions);

        // Marqueur lui-même coupé : « T » | « N… ».
        (rien, reste) = AnalyseurTag.Extraire("xxT");
        Assert.Empty(rien);
        // trame[1..] leaves out the T because the tail kept from "xxT" already supplies it.
        Assert.Single(AnalyseurTag.Extraire(reste + trame[1..]).Impulsions);
    }

    [Fact]
    public async Task Chrono_recoit_une_trame_coupee_sur_la_socket()
    {
        using var ecoute = new TcpListener(IPAddress.Loopback, 0);
        ecoute.Start();
        using var chrono = new ChronoTag();
        // RunContinuationsAsynchronously keeps the awaiting code off the thread that raises
        // ImpulsionRecue.
        var recue = new TaskCompletionSource<ImpulsionTag>(TaskCreationOptions.RunContinuationsAsynchronously);
        chrono.ImpulsionRecue += (_, i) => recue.TrySetResult(i);

        // Listening on port 0 lets the system pick a free port, which is read back from
        // LocalEndpoint.
        Assert.True(await chrono.ConnecterAsync("127.0.0.1", ((IPEndPoint)ecoute.LocalEndpoint).Port));
        using var client = await ecoute.AcceptTcpClientAsync();
        var flux = client.GetStream();
        var octets = Encoding.Latin1.GetBytes(Trame(4, "   10053012"));
        // The frame is split after 10 bytes, with a pause before the rest, so ChronoTag most
        // likely receives two separate reads and must join them.
        await flux.WriteAsync(octets.AsMemory(0, 10));
        await flux.FlushAsync();
        await Task.Delay(100);
        await flux.WriteAsync(octets.AsMemory(10));

        Assert.Equal(new ImpulsionTag(4, new TimeSpan(0, 10, 5, 30, 120)), await recue.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        await chrono.DeconnecterAsync();
    }
}
