using System.Globalization;
using System.IO;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.App.Hosting;

/// <summary>
/// Journal local de l'application.
/// </summary>
public static class Journal
{
    /// <summary>
    /// A single lock serializes appends from every thread writing to the shared monthly file.
    /// </summary>
    private static readonly object Verrou = new();

    /// <summary>Fichier du mois en cours.</summary>
    public static string Fichier => Path.Combine(DrareToPaths.LogsDirectory, $"r-cycling-{DateTime.Now:yyyy-MM}.log");

    public static void Ecrire(string message)
    {
        try
        {
            // The directory is created on every write, so the log survives the folder being
            // deleted while the application runs.
            DrareToPaths.EnsureDirectories();

            lock (Verrou)
            {
                File.AppendAllText(
                    Fichier,
                    $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}  {message}{Environment.NewLine}");
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Le message d'une exception, suivi de celui de sa cause première quand il diffère.
    /// </summary>
    public static string Cause(Exception ex)
    {
        var cause = ex;
        while (cause.InnerException is not null)
        {
            cause = cause.InnerException;
        }

        // Only the innermost cause is added; middle exceptions are left out, for example "A (C)"
        // for a chain A→B→C.
        return cause.Message == ex.Message ? ex.Message : ex.Message + " (" + cause.Message + ")";
    }
}
