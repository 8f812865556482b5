using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;

namespace DrareTo.Timing.Transport;

/// <summary>
/// « Mode simulation » : un décodeur logiciel, joint sans réseau, qui répond aux commandes comme
/// le décodeur (grammaire de <see cref="ChronelecFrameParser"/>). Il émet son statut à chaque
/// <see cref="IntervalleStatut"/> ; tant que son chrono tourne, il lit un transpondeur de son
/// peloton à chaque <see cref="IntervallePassages"/>, un seul passage restant en attente jusqu'à
/// son acquittement.
/// </summary>
public sealed class SimulatedDecoderTransport : IDecoderTransport
{
    private readonly ChronelecFrameParser _parser = new();
    private readonly object _verrou = new();
    private readonly Random _hasard = new();
    /// <summary>
    /// _horloge runs from construction and schedules both timers. _chrono is the race time, started
    /// only by the start command.
    /// </summary>
    private readonly Stopwatch _horloge = Stopwatch.StartNew();
    private readonly Stopwatch _chrono = new();
    /// <summary>
    /// Each SendAsync adds one release, so several commands cause that many extra loop turns
    /// without waiting.
    /// </summary>
    private readonly SemaphoreSlim _reveil = new(0);
    private readonly string[] _puces;
    private Channel<string>? _trames;
    private CancellationTokenSource? _arret;
    private Task? _boucle;
    private bool _passageEnAttente;
    private TimeSpan _prochainStatut;
    private TimeSpan _prochainPassage;

    public SimulatedDecoderTransport()
    {
        // Peloton simulé : 40 puces distinctes de 7 chiffres.
        _puces = Enumerable.Range(0, int.MaxValue)
            .Select(_ => _hasard.Next(1_000_000, 10_000_000).ToString(System.Globalization.CultureInfo.InvariantCulture))
            .Distinct().Take(40).ToArray();
    }

    /// <summary>Période des trames de statut.</summary>
    public TimeSpan IntervalleStatut { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>Délai entre le démarrage ou un acquittement et le passage suivant.</summary>
    public TimeSpan IntervallePassages { get; init; } = TimeSpan.FromSeconds(1.5);

    /// <inheritdoc />
    public bool IsConnected { get; private set; }

    /// <summary>Un décodeur logiciel ne se perd pas : l'événement n'est jamais déclenché.</summary>
    public event EventHandler? Disconnected { add { } remove { } }

    /// <inheritdoc />
    public Task ConnectAsync(CancellationToken ct = default)
    {
        lock (_verrou)
        {
            // A second connect keeps the existing channel and loop.
            if (IsConnected)
            {
                return Task.CompletedTask;
            }

            _trames = Channel.CreateUnbounded<string>();
            _arret = new CancellationTokenSource();
            // The status is due at once, so a frame is emitted as soon as the loop starts.
            _prochainStatut = _horloge.Elapsed;
            IsConnected = true;
            var arret = _arret.Token;
            // The token is captured in a local so that replacing _arret later cannot affect this
            // loop.
            _boucle = Task.Run(() => SimulerAsync(arret), CancellationToken.None);
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task DisconnectAsync(CancellationToken ct = default)
    {
        Task? boucle;
        lock (_verrou)
        {
            IsConnected = false;
            // The loop takes _verrou on every turn, so it is awaited outside the lock.
            _arret?.Cancel();
            boucle = _boucle;
            _boucle = null;
        }

        if (boucle is not null)
        {
            await boucle.ConfigureAwait(false);
        }

        lock (_verrou)
        {
            // The channel is completed only after the loop has ended, so no frame is written after
            // completion.
            _trames?.Writer.TryComplete();
            _arret?.Dispose();
            _arret = null;
        }
    }

    /// <summary>Reçoit les commandes du programme et y répond comme le décodeur.</summary>
    public Task SendAsync(byte[] data, CancellationToken ct = default)
    {
        lock (_verrou)
        {
            if (!IsConnected)
            {
                throw new InvalidOperationException("Décodeur non connecté.");
            }

            var maintenant = _horloge.Elapsed;
            foreach (var commande in _parser.LireCommandes(data))
            {
                switch (commande)
                {
                    // A start while the chrono runs is ignored. A start after a stop restarts the
                    // race time from zero.
                    case ChronelecFrameParser.CommandeDemarrer when !_chrono.IsRunning:
                        _chrono.Restart();
                        _prochainPassage = maintenant + IntervallePassages;
                        break;
                    // Stopping keeps the elapsed time, and a passage already pending stays
                    // pending.
                    case ChronelecFrameParser.CommandeArreter:
                        _chrono.Stop();
                        break;
                    case ChronelecFrameParser.CommandeAcquitter when _passageEnAttente:
                        _passageEnAttente = false;
                        _prochainPassage = maintenant + IntervallePassages;
                        break;
                    // The status becomes due now; the Release below wakes the loop to emit it.
                    case ChronelecFrameParser.CommandeEtat:
                        _prochainStatut = maintenant;
                        break;
                }
            }
        }

        _reveil.Release();
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task<string> ReceiveAsync(CancellationToken ct = default)
    {
        // After a disconnect, this still holds the completed channel, so reads end once it is
        // drained.
        var trames = _trames ?? throw new InvalidOperationException("Décodeur non connecté.");
        return await trames.Reader.ReadAsync(ct).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync() => await DisconnectAsync().ConfigureAwait(false);

    private async Task SimulerAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            TimeSpan attente;
            lock (_verrou)
            {
                var maintenant = _horloge.Elapsed;
                if (maintenant >= _prochainStatut)
                {
                    Emettre(new StatusFrame
                    {
                        Horloge = DateTime.Now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                        TempsCourse = TempsChrono(),
                        ChronoArrete = !_chrono.IsRunning,
                        Bruit = _hasard.Next(0, 16),
                    });
                    _prochainStatut = maintenant + IntervalleStatut;
                }

                // Only one passage is outstanding until the next acknowledgement.
                var passageAttendu = _chrono.IsRunning && !_passageEnAttente;
                if (passageAttendu && maintenant >= _prochainPassage)
                {
                    Emettre(new PassageFrame
                    {
                        NumeroTranspondeur = _puces[_hasard.Next(_puces.Length)],
                        TempsPassage = TempsChrono(),
                        Boucle = _hasard.Next(10) == 0 ? BoucleType.Box : BoucleType.Start,
                        PuissanceReception = _hasard.Next(40, 100),
                        NiveauBatterie = _hasard.Next(20, 101),
                    });
                    _passageEnAttente = true;
                    // Cleared so the wait below is computed against the status alone.
                    passageAttendu = false;
                }

                // Example: now 4.0 s, passage due 4.2 s, status due 5.0 s gives a wait of 0.2 s.
                var prochain = passageAttendu && _prochainPassage < _prochainStatut ? _prochainPassage : _prochainStatut;
                attente = prochain - maintenant;
            }

            try
            {
                // A command wakes the loop early, so a start or an acknowledgement reschedules at once.
                await _reveil.WaitAsync(attente > TimeSpan.Zero ? attente : TimeSpan.Zero, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    /// <summary>Temps du chrono à la milliseconde.</summary>
    private TimeSpan TempsChrono() => TimeSpan.FromMilliseconds((long)_chrono.Elapsed.TotalMilliseconds);

    /// <summary>
    /// On an unbounded channel TryWrite fails only once the channel is completed, so a late frame
    /// is dropped.
    /// </summary>
    private void Emettre(DecoderFrame trame) => _trames?.Writer.TryWrite(_parser.Formater(trame));
}
