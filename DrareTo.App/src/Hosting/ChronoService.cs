using System.IO;
using System.Text.Json;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.App.Hosting;

/// <summary>Chronomètres annexes de la course (hors course officielle), propriété de l'hôte,
/// persistés dans <c>chronos.json</c> pour survivre au redémarrage de l'application.</summary>
public sealed class ChronoService
{
    private static readonly string Fichier = Path.Combine(DrareToPaths.DataDirectory, "chronos.json");
    private readonly Dictionary<int, Etat> _chronos;

    public ChronoService() => _chronos = Charger();

    /// <summary>
    /// A race counts as running only while it has an entry whose end time is still unset; a stopped
    /// or unknown race is not running.
    /// </summary>
    public bool EnCours(int courseId) => _chronos.TryGetValue(courseId, out var e) && e.FinUtc is null;
    public bool Existe(int courseId) => _chronos.ContainsKey(courseId);

    public void Demarrer(int courseId)
    {
        // Restarting replaces any earlier entry, so the previous start and end times are lost and
        // timing begins again from now.
        _chronos[courseId] = new Etat { DebutUtc = DateTime.UtcNow, FinUtc = null };
        Sauver();
    }

    /// <summary>Stoppe le chronomètre de la course.
    /// Ne fait rien s'il n'existe pas ou s'il est déjà arrêté.</summary>
    public void Arreter(int courseId)
    {
        if (_chronos.TryGetValue(courseId, out var e) && e.FinUtc is null)
        {
            e.FinUtc = DateTime.UtcNow;
            Sauver();
        }
    }

    /// <summary>
    /// A running stopwatch is measured against the current UTC time; an unknown race gives zero
    /// rather than failing.
    /// </summary>
    public TimeSpan Elapsed(int courseId) => _chronos.TryGetValue(courseId, out var e)
        ? (e.FinUtc ?? DateTime.UtcNow) - e.DebutUtc
        : TimeSpan.Zero;

    private static Dictionary<int, Etat> Charger()
    {
        try
        {
            // A missing, unreadable or malformed file, or a JSON null, all yield an empty set of
            // stopwatches instead of blocking startup.
            if (File.Exists(Fichier))
                return JsonSerializer.Deserialize<Dictionary<int, Etat>>(File.ReadAllText(Fichier)) ?? new();
        }
        catch { /* fichier absent/corrompu : on démarre sans chrono */ }
        return new();
    }

    private void Sauver()
    {
        try
        {
            DrareToPaths.EnsureDirectories();
            // The whole dictionary is rewritten on every change, so the file always reflects the
            // latest start or stop; write errors are swallowed and only the in-memory state stays
            // current.
            File.WriteAllText(Fichier, JsonSerializer.Serialize(_chronos));
        }
        catch { /* non bloquant */ }
    }

    private sealed class Etat { public DateTime DebutUtc { get; set; } public DateTime? FinUtc { get; set; } }
}
