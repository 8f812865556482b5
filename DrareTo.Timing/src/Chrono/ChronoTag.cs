/*
 * Listens to the CF-609 over TCP and turns its byte stream into pulse events, never writing to the
 * socket. ConnecterAsync tears down any previous session, connects, then starts LireAsync on the
 * thread pool with its own cancellation source. LireAsync raises ImpulsionRecue from that
 * background task; EtatChange reports state as text.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DrareTo.Timing.Chrono;

/// <summary>
/// Connexion au chronomètre CF-609 (Tag) par Ethernet, en lecture
/// seule : rien n'est envoyé au chronomètre, on ne fait
/// qu'écouter le flux d'impulsions.
///
/// Connexion **TCP**, port **7000** par défaut.
/// </summary>
public sealed class ChronoTag : IChronoTag
{
    public const int PortParDefaut = 7000;

    private TcpClient? _client;
    private CancellationTokenSource? _arret;
    private Task? _lecture;

    public bool Connecte => _client?.Connected ?? false;

    /// <inheritdoc />
    public event EventHandler<ImpulsionTag>? ImpulsionRecue;

    /// <inheritdoc />
    public event EventHandler<string>? EtatChange;

    /// <inheritdoc />
    public async Task<bool> ConnecterAsync(string adresse, int port = PortParDefaut, CancellationToken ct = default)
    {
        // Doing this first means a second connect never leaves an older read loop running on a
        // replaced client.
        await DeconnecterAsync().ConfigureAwait(false);

        if (string.IsNullOrWhiteSpace(adresse))
        {
            EtatChange?.Invoke(this, "Adresse du chronomètre non renseignée.");
            return false;
        }

        try
        {
            _client = new TcpClient();
            using var delai = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The 5-second limit is linked to the caller's token, so either one ends ConnectAsync
            // with OperationCanceledException, handled below.
            delai.CancelAfter(TimeSpan.FromSeconds(5));
            await _client.ConnectAsync(adresse.Trim(), port, delai.Token).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is SocketException
            or OperationCanceledException or FormatException)
        {
            EtatChange?.Invoke(this, $"Chronomètre injoignable sur {adresse}:{port}.");
            _client?.Dispose();
            _client = null;
            return false;
        }

        _arret = new CancellationTokenSource();
        // The loop gets a fresh token independent of ct, so only DeconnecterAsync or Dispose stop
        // reading.
        _lecture = Task.Run(() => LireAsync(_arret.Token), CancellationToken.None);

        EtatChange?.Invoke(this, $"Chrono connecté ({adresse}:{port}).");
        return true;
    }

    /// <inheritdoc />
    public async Task DeconnecterAsync()
    {
        if (_arret is not null)
        {
            await _arret.CancelAsync().ConfigureAwait(false);
            if (_lecture is not null)
            {
                // Waiting for the loop before closing the client keeps it off a disposed stream;
                // the expected cancellation is swallowed.
                try { await _lecture.ConfigureAwait(false); }
                catch (OperationCanceledException) { }
            }

            _arret.Dispose();
            _arret = null;
            _lecture = null;
        }

        _client?.Close();
        _client?.Dispose();
        _client = null;
    }

    private async Task LireAsync(CancellationToken ct)
    {
        var flux = _client!.GetStream();
        var octets = new byte[4096];
        var tampon = string.Empty;

        try
        {
            while (!ct.IsCancellationRequested)
            {
                var lus = await flux.ReadAsync(octets, ct).ConfigureAwait(false);
                // Zero bytes read means the remote side closed the connection.
                if (lus == 0)
                {
                    EtatChange?.Invoke(this, "Chronomètre déconnecté.");
                    return;
                }

                // Latin1 maps each byte to one char, so a frame split across packets rejoins
                // intact; the remainder from Extraire, such as a partial frame from its TN marker,
                // carries into the next read.
                tampon += Encoding.Latin1.GetString(octets, 0, lus);
                var (impulsions, reste) = AnalyseurTag.Extraire(tampon);
                tampon = reste;

                foreach (var impulsion in impulsions)
                {
                    ImpulsionRecue?.Invoke(this, impulsion);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Arrêt demandé — fin normale.
        }
        catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException)
        {
            EtatChange?.Invoke(this, $"Liaison chronomètre interrompue : {ex.Message}");
        }
    }

    public void Dispose()
    {
        _arret?.Cancel();
        _arret?.Dispose();
        _client?.Dispose();
    }
}
