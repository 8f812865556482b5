using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;
using DrareTo.Timing.Transport;

namespace DrareTo.Timing.Service;

/// <summary>
/// Service de chronométrage sur le décodeur : connecte le transport, lit les trames en tâche de
/// fond (trame brute → <see cref="FrameReceived"/>, passage → <see cref="Passages"/>, statut →
/// <see cref="StatusUpdated"/>) et envoie les commandes de la grammaire de
/// <see cref="ChronelecFrameParser"/>.
/// </summary>
public sealed class ChronelecTimingService : ITimingService
{
    private readonly IDecoderTransport _transport;
    private readonly ChronelecFrameParser _parser;
    private readonly Channel<PassageFrame> _passages = Channel.CreateUnbounded<PassageFrame>();
    private readonly SemaphoreSlim _verrou = new(1, 1);
    private CancellationTokenSource? _arret;
    private Task? _lecture;
    private int _connecte;

    public ChronelecTimingService(IDecoderTransport transport, ChronelecFrameParser parser)
    {
        _transport = transport;
        _parser = parser;
        _transport.Disconnected += (_, _) => Signaler(false);
    }

    /// <inheritdoc />
    public bool IsConnected => _transport.IsConnected;

    /// <summary>
    /// Flux des passages reconnus. Il survit aux déconnexions et n'est clos qu'à la libération du
    /// service, pour que le traitement des passages reste branché.
    /// </summary>
    public ChannelReader<PassageFrame> Passages => _passages.Reader;

    /// <inheritdoc />
    public event EventHandler<StatusFrame>? StatusUpdated;

    /// <inheritdoc />
    public event EventHandler<string>? FrameReceived;

    /// <inheritdoc />
    public event EventHandler<DecoderCommandSent>? CommandSent;

    /// <inheritdoc />
    public event EventHandler<TimingConnectionState>? ConnectionChanged;

    /// <summary>Connecte le transport (l'échec remonte en exception) puis lance la lecture.</summary>
    public async Task ConnectAsync(CancellationToken ct = default)
    {
        await _verrou.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_lecture is not null && _transport.IsConnected)
            {
                return;
            }

            await ArreterLectureAsync().ConfigureAwait(false);
            await _transport.ConnectAsync(ct).ConfigureAwait(false);
            _arret = new CancellationTokenSource();
            var arret = _arret.Token;
            _lecture = Task.Run(() => LireAsync(arret), CancellationToken.None);
            Signaler(true);
        }
        finally
        {
            _verrou.Release();
        }
    }

    /// <inheritdoc />
    public async Task DisconnectAsync()
    {
        await _verrou.WaitAsync().ConfigureAwait(false);
        try
        {
            await ArreterLectureAsync().ConfigureAwait(false);
            await _transport.DisconnectAsync().ConfigureAwait(false);
            Signaler(false);
        }
        finally
        {
            _verrou.Release();
        }
    }

    /// <inheritdoc />
    public Task StartChronoAsync(CancellationToken ct = default)
        => EnvoyerAsync("Démarrage chrono", ChronelecFrameParser.CommandeDemarrer, ct);

    /// <inheritdoc />
    public Task StopChronoAsync(CancellationToken ct = default)
        => EnvoyerAsync("Arrêt chrono", ChronelecFrameParser.CommandeArreter, ct);

    /// <inheritdoc />
    public Task AcknowledgePassageAsync(CancellationToken ct = default)
        => EnvoyerAsync("Acquittement passage", ChronelecFrameParser.CommandeAcquitter, ct);

    public async ValueTask DisposeAsync()
    {
        await DisconnectAsync().ConfigureAwait(false);
        await _transport.DisposeAsync().ConfigureAwait(false);
        _passages.Writer.TryComplete();
    }

    private async Task EnvoyerAsync(string nom, string commande, CancellationToken ct)
    {
        var donnees = _parser.Encoder(commande);
        await _transport.SendAsync(donnees, ct).ConfigureAwait(false);
        CommandSent?.Invoke(this, new DecoderCommandSent(nom, donnees));
    }

    private async Task LireAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            string brute;
            try
            {
                brute = await _transport.ReceiveAsync(ct).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Arrêt demandé, ou liaison close : le transport signale lui-même la perte.
                return;
            }

            FrameReceived?.Invoke(this, brute);
            switch (_parser.Analyser(brute))
            {
                case PassageFrame passage:
                    _passages.Writer.TryWrite(passage);
                    break;
                case StatusFrame statut:
                    StatusUpdated?.Invoke(this, statut);
                    break;
            }
        }
    }

    private async Task ArreterLectureAsync()
    {
        if (_arret is null)
        {
            return;
        }

        await _arret.CancelAsync().ConfigureAwait(false);
        if (_lecture is not null)
        {
            await _lecture.ConfigureAwait(false);
        }

        _arret.Dispose();
        _arret = null;
        _lecture = null;
    }

    /// <summary>Publie un changement d'état, une seule fois par connexion ou perte.</summary>
    private void Signaler(bool connecte)
    {
        if (Interlocked.Exchange(ref _connecte, connecte ? 1 : 0) != (connecte ? 1 : 0))
        {
            ConnectionChanged?.Invoke(this, connecte ? TimingConnectionState.Connected : TimingConnectionState.Disconnected);
        }
    }
}
