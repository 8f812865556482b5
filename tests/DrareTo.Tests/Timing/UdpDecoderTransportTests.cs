/*
 * Tests UdpDecoderTransport through ChronelecTimingService, with a UdpClient playing the decoder.
 * ConnectAsync sends ETAT and completes once a status comes back, and a passage split across two
 * datagrams is rejoined. ACK goes back to the sender's endpoint, and silence longer than
 * DelaiPerteLiaison raises Disconnected. The second test connects to a port with nothing behind it
 * and expects failure.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;
using DrareTo.Timing.Service;
using DrareTo.Timing.Transport;

namespace DrareTo.Tests.Timing;

public class UdpDecoderTransportTests
{
    private const char Etx = ChronelecFrameParser.Etx;

    /// <summary>
    /// Short delays keep both tests quick: 500 ms to get the connection answer, and 1 s of silence
    /// before the link counts as lost.
    /// </summary>
    private static ChronelecTimingService Service(int port) => new(
        new UdpDecoderTransport(new DecoderOptions
        {
            Host = "127.0.0.1", Port = port, Mode = TransportMode.Udp,
            DelaiConnexion = TimeSpan.FromMilliseconds(500), DelaiPerteLiaison = TimeSpan.FromSeconds(1),
        }),
        new ChronelecFrameParser());

    [Fact]
    public async Task Liaison_udp_recoit_les_trames_acquitte_et_signale_la_perte()
    {
        using var pair = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var port = ((IPEndPoint)pair.Client.LocalEndPoint!).Port;
        await using var timing = Service(port);
        var perdue = new TaskCompletionSource<TimingConnectionState>(TaskCreationOptions.RunContinuationsAsynchronously);
        timing.ConnectionChanged += (_, e) => { if (e == TimingConnectionState.Disconnected) perdue.TrySetResult(e); };
        using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(5));

        var connexion = timing.ConnectAsync(delai.Token);
        // The service's first datagram reveals its endpoint, which is used as the reply address.
        var demande = await pair.ReceiveAsync(delai.Token);
        Assert.Equal($"ETAT{Etx}", Encoding.ASCII.GetString(demande.Buffer));
        async Task Envoyer(string texte) => await pair.SendAsync(Encoding.ASCII.GetBytes(texte), demande.RemoteEndPoint, delai.Token);
        // A status and the start of a passage, then the end of the passage in the next datagram.
        await Envoyer($"S;10:00:00;0:00:00.000;0;3{Etx}P;0000123;0:01:");
        await connexion;
        Assert.True(timing.IsConnected);
        // The second half completes the passage: 0:01:02.345 gives 1 min 2 s 345 ms.
        await Envoyer($"02.345;S;60;80{Etx}");

        var passage = await timing.Passages.ReadAsync(delai.Token);
        Assert.Equal("0000123", passage.NumeroTranspondeur);
        Assert.Equal(new TimeSpan(0, 0, 1, 2, 345), passage.TempsPassage);
        await timing.AcknowledgePassageAsync(delai.Token);
        Assert.Equal($"ACK{Etx}", Encoding.ASCII.GetString((await pair.ReceiveAsync(delai.Token)).Buffer));

        // The peer falls silent: the link is reported lost.
        await perdue.Task.WaitAsync(delai.Token);
        Assert.False(timing.IsConnected);
        // Once the link is lost, acknowledging throws InvalidOperationException instead of
        // sending.
        await Assert.ThrowsAsync<InvalidOperationException>(() => timing.AcknowledgePassageAsync(delai.Token));
    }

    [Fact]
    public async Task Connexion_sans_decodeur_echoue()
    {
        // Binding and then releasing a UdpClient yields a port that nothing listens on.
        int port;
        using (var libre = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            port = ((IPEndPoint)libre.Client.LocalEndPoint!).Port;
        }

        await using var timing = Service(port);
        // With no status in reply, ConnectAsync throws; the exception type is left open.
        await Assert.ThrowsAnyAsync<Exception>(() => timing.ConnectAsync());
        Assert.False(timing.IsConnected);
    }
}
