using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace DrareTo.Infrastructure.Persistence;

/// <summary>
/// Intercepte chaque ouverture de connexion SQLite pour appliquer des PRAGMA de robustesse :
/// <list type="bullet">
/// <item><description><c>busy_timeout</c> : attente d'un verrou au lieu d'échouer immédiatement ;</description></item>
/// <item><description><c>journal_mode=WAL</c> : meilleure tolérance aux accès concurrents ;</description></item>
/// <item><description><c>synchronous=NORMAL</c> : compromis performance/durabilité suffisant en WAL.</description></item>
/// </list>
/// </summary>
public sealed class SqlitePragmaInterceptor : DbConnectionInterceptor
{
    private readonly int _busyTimeoutMs;

    /// <summary>Crée l'intercepteur avec le timeout (en ms) du verrou busy_timeout.</summary>
    /// <param name="busyTimeoutMs">Timeout (ms) avant erreur en cas de blocage ; 5000 par défaut.</param>
    public SqlitePragmaInterceptor(int busyTimeoutMs = 5000) => _busyTimeoutMs = busyTimeoutMs;

    public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
        => Apply(connection);

    public override async Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        => await ApplyAsync(connection, cancellationToken).ConfigureAwait(false);

    private void Apply(DbConnection connection)
    {
        using DbCommand cmd = connection.CreateCommand();
        // busy_timeout and synchronous apply only to this connection, so they are set again on
        // each open. busy_timeout comes first so the WAL switch can wait for a lock instead of
        // failing at once.
        cmd.CommandText = $"PRAGMA busy_timeout={_busyTimeoutMs}; PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
        cmd.ExecuteNonQuery();
    }

    private async Task ApplyAsync(DbConnection connection, CancellationToken ct)
    {
        await using DbCommand cmd = connection.CreateCommand();
        // Keep this text identical to the synchronous version so both paths configure connections
        // the same way.
        cmd.CommandText = $"PRAGMA busy_timeout={_busyTimeoutMs}; PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL;";
        await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    }
}
