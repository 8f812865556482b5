/*
 * Sends a race's files to the committee. The given files are zipped and uploaded by FTP, followed
 * by the optional scratch ranking, and each address in the directory can then be emailed.
 * EnvoyerAsync runs every action through the local Etape wrapper, which writes a success or
 * failure line to a shared report, so one failure never stops the later steps. Settings are read
 * inside each step through Reglage. A missing or invalid setting therefore fails only the steps
 * that read it. The emails depend on the directory read: if that read fails, the list stays empty
 * and no email is attempted.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Text;
using DrareTo.Application.Parametres;
using DrareTo.Application.Transfert;
using Microsoft.Extensions.Configuration;

namespace DrareTo.Infrastructure.Transfert;

/// <summary>Transfert des fichiers de course au comité : archive zip et classement scratch déposés sur le
/// serveur FTP de transfert, puis avis par courriel à chaque adresse de l'annuaire. Réglages (appsettings.json) :
/// <c>Transfert:FtpUrl</c>, <c>Transfert:FtpUser</c>, <c>Transfert:FtpPassword</c>, <c>Transfert:SmtpHost</c>,
/// <c>Transfert:SmtpPort</c>, <c>Transfert:Expediteur</c>.</summary>
public sealed class TransfertAura : ITransfertAura
{
    private readonly IAdresseMailRepository _adresses;
    private readonly IConfiguration _config;

    public TransfertAura(IAdresseMailRepository adresses, IConfiguration config)
    {
        _adresses = adresses;
        _config = config;
    }

    /// <summary>Renvoie le compte rendu, une ligne par étape : ✓ réussie, ✗ échouée avec la raison.
    /// Une étape en échec n'empêche pas les suivantes.</summary>
    public async Task<string?> EnvoyerAsync(
        string nomZip, IReadOnlyList<FichierTransfert> fichiers, FichierTransfert? classementScratch,
        InfosCourseTransfert course, bool envoyerCourriels = true, CancellationToken ct = default)
    {
        var rapport = new StringBuilder();
        async Task Etape(string libelle, Func<Task> action)
        {
            // The when filter lets an exception escape once cancellation has been requested. The
            // whole send then ends instead of recording a failure line and moving on.
            try { await action(); rapport.AppendLine($"✓ {libelle}"); }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            { rapport.AppendLine($"✗ {libelle} : {ex.GetBaseException().Message}"); }
        }

        // Compresser runs inside the lambda, so a zipping error is reported as a failure of this
        // upload step.
        await Etape($"Dépôt FTP de {nomZip}", () => DeposerAsync(nomZip, Compresser(fichiers), ct));
        if (classementScratch is not null)
            await Etape($"Dépôt FTP de {classementScratch.Nom}",
                () => DeposerAsync(classementScratch.Nom, classementScratch.Contenu, ct));

        if (envoyerCourriels)
        {
            // The empty default matters: if the directory read fails, the loop below has nothing
            // to iterate.
            IReadOnlyList<Domain.Entities.AdresseMail> adresses = [];
            await Etape("Lecture de l'annuaire des courriels", async () => adresses = await _adresses.GetAllAsync(ct));
            foreach (var adresse in adresses)
                await Etape($"Courriel à {adresse.Mail}",
                    () => EnvoyerCourrielAsync(adresse.Mail, nomZip, classementScratch, course, ct));
        }
        // TrimEnd drops the newline left by the last AppendLine. At least the zip upload step
        // always runs, so the report is never empty.
        return rapport.ToString().TrimEnd();
    }

    /// <summary>Archive zip des fichiers, chacun sous son nom.</summary>
    private static byte[] Compresser(IReadOnlyList<FichierTransfert> fichiers)
    {
        using var memoire = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed. Disposing the
        // archive at the end of this block writes the zip's central directory, and that must
        // happen before ToArray.
        using (var zip = new ZipArchive(memoire, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var fichier in fichiers)
            {
                using var entree = zip.CreateEntry(fichier.Nom, CompressionLevel.Optimal).Open();
                entree.Write(fichier.Contenu);
            }
        return memoire.ToArray();
    }

    /// <summary>Dépose un fichier dans le dossier <c>Transfert:FtpUrl</c> du serveur FTP.</summary>
    private async Task DeposerAsync(string nom, byte[] contenu, CancellationToken ct)
    {
        var dossier = Reglage("FtpUrl").TrimEnd('/') + "/";
#pragma warning disable SYSLIB0014 // FtpWebRequest : marqué obsolète, toujours fonctionnel, sans paquet de plus.
        // EscapeDataString also escapes "/", so the file name stays a single path segment.
        var requete = (FtpWebRequest)WebRequest.Create(new Uri(new Uri(dossier), Uri.EscapeDataString(nom)));
#pragma warning restore SYSLIB0014
        requete.Method = WebRequestMethods.Ftp.UploadFile;
        requete.Credentials = new NetworkCredential(_config["Transfert:FtpUser"], _config["Transfert:FtpPassword"]);
        requete.UseBinary = true;
        requete.KeepAlive = false;
        requete.ContentLength = contenu.Length;
        // Cancelling the token aborts the request. The registration is removed when the method
        // exits.
        using var annulation = ct.Register(requete.Abort);
        await using (var flux = await requete.GetRequestStreamAsync())
            await flux.WriteAsync(contenu, ct);
        // Awaiting the response completes the upload and raises any server refusal as an
        // exception, which Etape then records.
        using var reponse = (FtpWebResponse)await requete.GetResponseAsync();
    }

    /// <summary>Avis de transfert à une adresse, le classement scratch en pièce jointe.</summary>
    private async Task EnvoyerCourrielAsync(string destinataire, string nomZip, FichierTransfert? classementScratch,
        InfosCourseTransfert course, CancellationToken ct)
    {
        // Blank values are skipped when the body is built. In Comité, Trim removes the stray space
        // when only the code or only the name is present, and an all-blank result is omitted.
        var lignes = new (string Libelle, string? Valeur)[]
        {
            ("Date", course.Date.ToString("dd/MM/yyyy")),
            ("Course", course.Nom),
            ("Lieu", course.Lieu),
            ("Discipline", course.Discipline),
            ("Code épreuve", course.CodeEpreuve),
            ("Club organisateur", course.ClubOrganisateur),
            ("Comité", $"{course.ComiteCode} {course.ComiteNom}".Trim()),
        };
        var corps = new StringBuilder($"Bonjour,\n\nLes fichiers de la course sont transmis au comité (archive {nomZip}).\n\n");
        foreach (var (libelle, valeur) in lignes.Where(l => !string.IsNullOrWhiteSpace(l.Valeur)))
            corps.Append(libelle).Append(" : ").Append(valeur).Append('\n');
        if (classementScratch is not null) corps.Append("\nLe classement scratch est joint.\n");

        // Reglage throws when Expediteur is missing, so the same failure line appears for every
        // address.
        using var message = new MailMessage(Reglage("Expediteur"), destinataire,
            $"Transfert de la course {course.Nom} du {course.Date:dd/MM/yyyy}", corps.ToString())
        {
            SubjectEncoding = Encoding.UTF8,
            BodyEncoding = Encoding.UTF8,
        };
        // The attachment is always labelled application/pdf, whatever the content.
        if (classementScratch is not null)
            message.Attachments.Add(new Attachment(new MemoryStream(classementScratch.Contenu), classementScratch.Nom,
                "application/pdf"));
        // The port defaults to 25 when absent. A non-numeric value makes int.Parse throw, which
        // fails this address's step.
        using var client = new SmtpClient(Reglage("SmtpHost"), int.Parse(_config["Transfert:SmtpPort"] ?? "25"));
        await client.SendMailAsync(message, ct);
    }

    /// <summary>Un réglage <c>Transfert:…</c> requis ; son absence fait échouer l'étape qui le lit.</summary>
    private string Reglage(string cle) => string.IsNullOrWhiteSpace(_config["Transfert:" + cle])
        ? throw new InvalidOperationException($"Transfert:{cle} non configuré (appsettings.json).")
        : _config["Transfert:" + cle]!;
}
