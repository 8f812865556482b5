/*
 * Picks the interface language from French, English and German: first a code saved in a file,
 * otherwise the installed system language, and otherwise French. It applies the matching culture
 * to the process-wide defaults and the calling thread, then passes the code to the translations.
 * Definir validates and saves a new choice and then applies it again.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using DrareTo.App.Hosting;
using DrareTo.Infrastructure.Persistence;

namespace DrareTo.App.Hosting;

/// <summary>Gère la langue de l'interface : culture des formats + traductions.</summary>
public sealed class LanguageService
{
    private static readonly string Fichier = Path.Combine(DrareToPaths.DataDirectory, "langue.txt");

    public string Code { get; private set; } = "fr";

    public LanguageService()
    {
        // A saved choice takes priority. Otherwise an installed culture such as de-AT gives "de",
        // and a language such as Spanish falls back to "fr".
        Code = Lire() ?? LangueSysteme();
        Appliquer();
    }

    private static string? Lire()
    {
        try
        {
            if (File.Exists(Fichier))
            {
                var code = File.ReadAllText(Fichier).Trim().ToLowerInvariant();
                // A file containing " EN " followed by a newline yields "en"; any other content,
                // or a read error caught below, returns null so the system language is used.
                if (code is "fr" or "en" or "de")
                {
                    return code;
                }
            }
        }
        catch
        {
        }

        return null;
    }

    private static string LangueSysteme() =>
        CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLowerInvariant() switch
        {
            "en" => "en",
            "de" => "de",
            _ => "fr",
        };

    public void Definir(string code)
    {
        code = code.Trim().ToLowerInvariant();
        // An unsupported code returns early, leaving Code, the file and the culture unchanged.
        if (code is not ("fr" or "en" or "de"))
        {
            return;
        }

        Code = code;

        // A write failure is swallowed, so the language still applies for this session but is not
        // remembered at the next start.
        try
        {
            DrareToPaths.EnsureDirectories();
            File.WriteAllText(Fichier, code);
        }
        catch
        {
        }

        Appliquer();
    }

    public string Libelle => Code switch
    {
        "en" => "English",
        "de" => "Deutsch",
        _ => "Français",
    };

    private void Appliquer()
    {
        CultureInfo culture = Code switch
        {
            "en" => CultureInfo.GetCultureInfo("en-GB"),
            "de" => CultureInfo.GetCultureInfo("de-DE"),
            _ => CultureInfo.GetCultureInfo("fr-FR"),
        };

        // Both the defaults and the calling thread's own culture are set, so formats change right
        // away on this thread as well as on threads that rely on the defaults.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;

        Traductions.Instance.Definir(Code);
    }
}
