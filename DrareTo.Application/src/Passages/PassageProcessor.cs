using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using DrareTo.Domain.Entities;
using DrareTo.Domain.Enums;
using DrareTo.Timing.Frames;

namespace DrareTo.Application.Passages;

/// <summary>
/// Traitement d'un passage reçu depuis l'interface matérielle : fenêtre de non-détection,
/// rattachement à un engagement, enregistrement via le bus, puis notification sans attendre
/// (section 8.1.5 des note.md).
/// </summary>
public sealed class PassageProcessor
{
    private readonly IPassageRepository _repository;
    private readonly TimeProvider _time;
    private readonly PassageProcessingOptions _options;
    private readonly ILogger<PassageProcessor> _logger;
    private readonly ConcurrentDictionary<string, TimeSpan> _lastSeen = new();

    /// <summary>Paires (course, clé d'engagement ou puce) déjà recensées — « 1 seul passage ».</summary>
    private readonly ConcurrentDictionary<string, byte> _dejaPasse = new();

    public PassageProcessor(
        IPassageRepository repository,
        TimeProvider? timeProvider = null,
        PassageProcessingOptions? options = null,
        ILogger<PassageProcessor>? logger = null)
    {
        _repository = repository;
        _time = timeProvider ?? TimeProvider.System;
        _options = options ?? new PassageProcessingOptions();
        _logger = logger ?? NullLogger<PassageProcessor>.Instance;
    }

    /// <summary>Émis (sans attente) à chaque passage recensé, enregistré en base ou non.</summary>
    public event EventHandler<PassageProcessedEventArgs>? PassageProcessed;

    /// <summary>Réinitialise les fenêtres de non-détection (changement de course).</summary>
    public void Reset()
    {
        // Both maps are keyed by race id, so without clearing they grow across races rather than
        // giving wrong answers.
        _lastSeen.Clear();
        _dejaPasse.Clear();
    }

    /// <summary>
    /// Amorce « 1 seul passage » avec les engagements de la course déjà marqués « déjà passé »
    /// en base, pour qu'un transpondeur déjà recensé n'enregistre plus jamais de passage.
    /// </summary>
    public void AmorcerDejaPasse(int courseId, IEnumerable<string> clesEngagementOuPuce)
    {
        foreach (var cle in clesEngagementOuPuce)
        {
            // TryAdd keeps priming idempotent; calling it twice or overlapping with live passages
            // adds no error.
            _dejaPasse.TryAdd($"{courseId}|{cle}", 0);
        }
    }

    /// <summary>
    /// Boucle du service applicatif : lit les passages au fil de l'eau et les traite un par un.
    /// Chaque passage n'est acquitté auprès de l'interface matérielle (pour la libération de
    /// mémoire, IQFLEX page 9) qu'une fois son traitement terminé sans erreur ; une erreur de
    /// traitement est journalisée et la lecture continue avec le passage suivant.
    /// </summary>
    public async Task RunAsync(
        ChannelReader<PassageFrame> passages,
        int courseId,
        Func<CancellationToken, Task>? acknowledge = null,
        CancellationToken ct = default)
    {
        await foreach (var frame in passages.ReadAllAsync(ct).ConfigureAwait(false))
        {
            try
            {
                await ProcessAsync(frame, courseId, ct).ConfigureAwait(false);
                // Acknowledgement only follows a clean processing run; a duplicate or ignored
                // outcome still counts as clean and is acknowledged.
                if (acknowledge is not null)
                {
                    await acknowledge(ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Arrêt propre du service (décision d'arrêt en cours de course) : on sort en
                // silence, sans acquittement supplémentaire.
                return;
            }
            catch (Exception ex)
            {
                // A failed frame is not acknowledged, so the hardware keeps it in memory while the
                // loop moves on.
                _logger.LogError(
                    ex,
                    "Erreur de traitement d'un passage (puce {Numero})",
                    frame.NumeroTranspondeur);
            }
        }
    }

    /// <summary>Recense un passage ; retourne ce qu'il est devenu (fenêtre ignorée, enregistré, isolé).</summary>
    public async Task<PassageOutcome> ProcessAsync(
        PassageFrame frame,
        int courseId,
        CancellationToken ct = default)
    {
        // Checked before anything else: nothing is looked up, stored or reported, and the dedup
        // windows are left untouched.
        if (_options.NePasCompterLesTours)
        {
            return PassageOutcome.Ignore;
        }

        var now = _time.GetUtcNow();

        // Mode test : aucun enregistrement, mais le passage est bien remonté à l'interface.
        if (_options.ModeTest)
        {
            var engagementTest = await _repository
                .FindEngagementAsync(courseId, frame.NumeroTranspondeur, ct).ConfigureAwait(false);
            PassageProcessed?.Invoke(this, new PassageProcessedEventArgs
            {
                Passage = ConstruirePassage(frame, courseId, engagementTest, now),
                Engagement = engagementTest,
                Outcome = PassageOutcome.Test,
            });
            return PassageOutcome.Test;
        }

        // Fenêtre de non-détection : on ignore les passages trop rapprochés pour une même puce
        // (le transpondeur est recensé plusieurs fois pendant sa traversée de la zone de passage).
        var key = $"{courseId}|{frame.NumeroTranspondeur}";
        // A frame with an earlier time than the last one stored is never suppressed, so clock
        // resets or replayed frames pass through and overwrite the stored time.
        if (_lastSeen.TryGetValue(key, out var previous)
            && frame.TempsPassage >= previous
            && frame.TempsPassage - previous < _options.TempsNonDetection)
        {
            _logger.LogDebug(
                "Passage trop rapproché ignoré pour la puce {Numero}",
                frame.NumeroTranspondeur);
            return PassageOutcome.Duplicate;
        }

        // The window restarts from every accepted frame, even one that later turns out to be a
        // database duplicate or a "single passage" rejection.
        _lastSeen[key] = frame.TempsPassage;

        var engagement = await _repository
            .FindEngagementAsync(courseId, frame.NumeroTranspondeur, ct).ConfigureAwait(false);

        // « 1 seul passage » (tag jetable IDCS) : seul le premier passage d'un engagé est pris
        // en compte ; les suivants (tour suivant, balises reprises…) sont écartés tant que
        // l'engagement n'est pas remis à « non passé » par un administrateur. La clé est celle
        // de l'engagement (IDCS) ou, à défaut, la puce.
        var cleDejaPasse = $"{courseId}|{engagement?.Id.ToString(CultureInfo.InvariantCulture) ?? frame.NumeroTranspondeur}";
        if (_options.UnSeulPassage && _dejaPasse.ContainsKey(cleDejaPasse))
        {
            _logger.LogDebug(
                "« 1 seul passage » : passage ignoré pour {Numero}",
                frame.NumeroTranspondeur);
            return PassageOutcome.Duplicate;
        }

        var passage = ConstruirePassage(frame, courseId, engagement, now);

        var inserted = await _repository.AddPassageAsync(passage, ct).ConfigureAwait(false);
        // A false result stops here before the "single passage" mark and the event, so a repeated
        // frame is never reported twice.
        if (!inserted)
        {
            // Doublon au sens de la contrainte d'unicité (course, puce, temps de passage).
            _logger.LogDebug(
                "Passage déjà enregistré (idempotent) pour la puce {Numero}",
                frame.NumeroTranspondeur);
            return PassageOutcome.Duplicate;
        }

        // Marked only after a successful insert, so a failed or rejected save leaves the entry
        // eligible for its first passage again.
        _dejaPasse.TryAdd(cleDejaPasse, 0);

        var outcome = engagement is null ? PassageOutcome.SavedUnknownTransponder : PassageOutcome.Saved;
        // Raised synchronously on the processing loop, so a slow or throwing handler delays or
        // fails this frame and blocks its acknowledgement.
        PassageProcessed?.Invoke(this, new PassageProcessedEventArgs
        {
            Passage = passage,
            Engagement = engagement,
            Outcome = outcome,
        });
        return outcome;
    }

    private static Passage ConstruirePassage(
        PassageFrame frame, int courseId, EngagementRef? engagement, DateTimeOffset now) => new()
        {
            CourseId = courseId,
            EngagementId = engagement?.Id,
            NumeroTranspondeur = frame.NumeroTranspondeur,
            TempsPassage = frame.TempsPassage,
            TempsPassageEnregistre = frame.TempsPassage,
            HorodatageReception = now.UtcDateTime,
            Boucle = MapBoucle(frame.Boucle),
            PuissanceReception = frame.PuissanceReception,
            NiveauBatterie = frame.NiveauBatterie,
            Manuel = false,
        };

    /// <summary>
    /// Any unrecognised loop type, including future ones, falls back to an unknown loop.
    /// </summary>
    private static TypeBoucle MapBoucle(BoucleType boucle) => boucle switch
    {
        BoucleType.Start => TypeBoucle.Start,
        BoucleType.Box => TypeBoucle.Box,
        _ => TypeBoucle.Inconnue,
    };
}
