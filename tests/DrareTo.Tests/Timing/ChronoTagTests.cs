/*
 * Drives ChronoTag against a local TcpListener. Two TN frames arrive, the second split across two
 * writes, and closing the remote side must be reported through EtatChange. Impulses are collected
 * in a concurrent queue because the events are raised off the test's thread.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrareTo.Timing.Chrono;

namespace DrareTo.Tests.Timing;

public class ChronoTagTests
{
    [Fact]
    public async Task Lit_les_impulsions_et_signale_la_fermeture_distante()
    {
        var ecoute = new TcpListener(IPAddress.Loopback, 0);
        ecoute.Start();
        try
        {
            var port = ((IPEndPoint)ecoute.LocalEndpoint).Port;
            using var chrono = new ChronoTag();
            var impulsions = new ConcurrentQueue<ImpulsionTag>();
            var deux = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var ferme = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Completes once two impulses are queued, so the remote socket is closed by the using
            // block only after both frames were parsed.
            chrono.ImpulsionRecue += (_, i) => { impulsions.Enqueue(i); if (impulsions.Count == 2) deux.TrySetResult(); };
            // The match is on the exact message text, so changing that text in ChronoTag breaks
            // this test.
            chrono.EtatChange += (_, m) => { if (m == "Chronomètre déconnecté.") ferme.TrySetResult(); };
            // One 5-second token bounds every wait, so a missing frame fails the test instead of
            // hanging it.
            using var delai = new CancellationTokenSource(TimeSpan.FromSeconds(5));

            Assert.True(await chrono.ConnecterAsync("127.0.0.1", port, delai.Token));
            using (var distant = await ecoute.AcceptTcpClientAsync(delai.Token))
            {
                var flux = distant.GetStream();
                // Two frames, the second cut across two writes.
                await flux.WriteAsync(Encoding.ASCII.GetBytes("TN 0000000001 4   12345678\r\nTN 0000000002 1   1235"), delai.Token);
                await flux.FlushAsync(delai.Token);
                await Task.Delay(50);
                await flux.WriteAsync(Encoding.ASCII.GetBytes("0005\r\n"), delai.Token);
                await deux.Task.WaitAsync(delai.Token);
            }

            await ferme.Task.WaitAsync(delai.Token);
            // "12345678" gives 12:34:56 and 780 ms. The second frame joins "1235" and "0005" into
            // 12:35:00 and 50 ms, which proves the halves were combined.
            Assert.Equal(
                [new ImpulsionTag(4, new TimeSpan(0, 12, 34, 56, 780)), new ImpulsionTag(1, new TimeSpan(0, 12, 35, 0, 50))],
                impulsions);
        }
        finally
        {
            // Stopping in finally releases the port even when an assertion fails.
            ecoute.Stop();
        }
    }
}
