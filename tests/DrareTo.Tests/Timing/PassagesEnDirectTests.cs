/*
 * Sets up the database with one entry holding chip 42, then a UdpClient on loopback plays the
 * decoder for ChronelecTimingService. After a status completes the connection, PassageProcessor
 * consumes the service's Passages channel while three passages are sent one by one. The recorded
 * passages are then read back from the repository.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;
using DrareTo.Infrastructure.Persistence;
using DrareTo.Tests.Infrastructure;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;
using DrareTo.Timing.Service;
using DrareTo.Timing.Transport;

namespace DrareTo.Tests.Timing;

public class PassagesEnDirectTests
{
    /// <summary>
    /// The live job as the program joins it: decoder (a UDP peer on 127.0.0.1, since the simulated
    /// decoder draws its own chips) → ChronelecTimingService → PassageProcessor → EfPassageRepository.
    /// </summary>
    [Fact]
    public async Task Passages_du_decodeur_enregistres_sur_l_engage_hors_fenetre_de_non_detection()
    {
        await using var b = await BaseTemporaire.CreerAsync();
        var coureur = await new EfLicencieRepository(b.Factory).AddAsync(new Licencie { NumeroLicence = "100", Nom = "Anquetil", Prenom = "Jacques" });
        var course = await new EfCourseRepository(b.Factory).AddAsync(new Course { Nom = "GP de Lyon", Date = new DateOnly(2026, 6, 1) });
        // The decoder later sends "000042". The recorded passages still point to this entry, so
        // matching tolerates the leading zeros.
        var engage = await new EfEngagementRepository(b.Factory).AddAsync(
            new Engagement { CourseId = course.Id, LicencieId = coureur.Id, Dossard = 3, NumeroTranspondeur = "42" });
        var repository = new EfPassageRepository(b.Factory);
        // Built as App.xaml.cs builds it (default window: 30 s).
        var processor = new PassageProcessor(repository, options: new PassageProcessingOptions());

        var parser = new ChronelecFrameParser();
        // Binding to port 0 gives a free port, which the service is then told to reach.
        using var pair = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        await using var timing = new ChronelecTimingService(new UdpDecoderTransport(new DecoderOptions
        {
            Host = "127.0.0.1", Port = ((IPEndPoint)pair.Client.LocalEndPoint!).Port, Mode = TransportMode.Udp,
        }), parser);
        using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        // Not awaited yet: the service's first datagram reveals its endpoint for replies, and
        // connecting completes only once the status below arrives.
        var connexion = timing.ConnectAsync(delai.Token);
        var programme = (await pair.ReceiveAsync(delai.Token)).RemoteEndPoint;
        // Frames are formatted and encoded by the same parser the service uses, so the bytes are
        // exactly what it expects to read.
        Task Envoyer(DecoderFrame trame) => pair.SendAsync(parser.Encoder(parser.Formater(trame)), programme, delai.Token).AsTask();
        await Envoyer(new StatusFrame { Horloge = "14:00:00", TempsCourse = TimeSpan.Zero, ChronoArrete = false, Bruit = 2 });
        await connexion;

        // Started before the passages are sent. It keeps running until disposal or the token ends
        // it.
        var live = processor.RunAsync(timing.Passages, course.Id, timing.AcknowledgePassageAsync, delai.Token);
        // 610 s is 10 s after 600 s, inside the default 30 s window, and is dropped. 640 s, 40 s
        // after 600 s, is recorded.
        foreach (var secondes in new[] { 600, 610, 640 })
        {
            // Each passage is acknowledged once processed, before the decoder sends the next.
            await Envoyer(new PassageFrame { NumeroTranspondeur = "000042", TempsPassage = TimeSpan.FromSeconds(secondes), Boucle = BoucleType.Start });
            // The ACK confirms the processor handled this passage before the next is sent; the Etx
            // terminator is trimmed before comparing.
            Assert.Equal("ACK", Encoding.ASCII.GetString((await pair.ReceiveAsync(delai.Token)).Buffer).TrimEnd(ChronelecFrameParser.Etx));
        }

        // The read at 610 s falls inside the no-detection window of the one at 600 s.
        var enregistres = (await repository.GetByCourseAsync(course.Id)).OrderBy(p => p.TempsPassage).ToList();
        Assert.Equal([TimeSpan.FromSeconds(600), TimeSpan.FromSeconds(640)], enregistres.Select(p => p.TempsPassage));
        Assert.All(enregistres, p => Assert.Equal(engage.Id, p.EngagementId));

        // Disposing the service is what lets RunAsync finish; otherwise the token's timeout would
        // make WaitAsync throw.
        await timing.DisposeAsync();
        await live.WaitAsync(delai.Token);
    }
}
