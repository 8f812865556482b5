// Stand-in for the mail server through which TransfertAura (DrareTo.Infrastructure/src/Transfert) sends the transfer notice.
// Listens on 127.0.0.1 and writes each message it receives, as sent (.eml), to a folder; the SMTP
// protocol itself is the SmtpServer package's.
using System.Buffers;
using System.Net;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace DrareTo.Stubs.ServeurTransfert;

/// <summary>Serveur SMTP local : chaque message reçu devient un fichier .eml dans <c>dossier</c>.</summary>
public sealed class ServeurSmtp : IAsyncDisposable
{
    private readonly SmtpServer.SmtpServer _serveur;
    private readonly Task _execution;

    private ServeurSmtp(SmtpServer.SmtpServer serveur)
    {
        _serveur = serveur;
        _execution = serveur.StartAsync(CancellationToken.None);
    }

    /// <summary>Démarre le serveur sur 127.0.0.1:<paramref name="port"/>.</summary>
    public static ServeurSmtp Demarrer(int port, string dossier)
    {
        Directory.CreateDirectory(dossier);
        var options = new SmtpServerOptionsBuilder()
            .ServerName("127.0.0.1")
            .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(new Depot(dossier));
        return new ServeurSmtp(new SmtpServer.SmtpServer(options, services));
    }

    public async ValueTask DisposeAsync()
    {
        _serveur.Shutdown();
        await _execution;
    }

    /// <summary>Écrit le message reçu tel quel.</summary>
    private sealed class Depot(string dossier) : MessageStore
    {
        public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
            ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
        {
            var chemin = Path.Combine(dossier, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}_{Guid.NewGuid():N}.eml");
            await using var fichier = File.Create(chemin);
            foreach (var morceau in buffer) await fichier.WriteAsync(morceau, cancellationToken);
            return SmtpResponse.Ok;
        }
    }
}
