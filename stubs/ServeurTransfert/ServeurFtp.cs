// Stand-in for the committee's transfer FTP server, where TransfertAura (DrareTo.Infrastructure/src/Transfert) deposits the
// race archive and the scratch ranking. Listens on 127.0.0.1 and stores each received file in a folder;
// the FTP protocol itself is FubarDev.FtpServer's.
using System.Security.Claims;
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace DrareTo.Stubs.ServeurTransfert;

/// <summary>Serveur FTP local : les fichiers déposés par l'utilisateur attendu arrivent dans <c>dossier</c>.</summary>
public sealed class ServeurFtp : IAsyncDisposable
{
    private readonly ServiceProvider _services;
    private readonly IFtpServerHost _hote;

    private ServeurFtp(ServiceProvider services)
    {
        _services = services;
        _hote = services.GetRequiredService<IFtpServerHost>();
    }

    /// <summary>Démarre le serveur sur 127.0.0.1:<paramref name="port"/>.</summary>
    public static async Task<ServeurFtp> DemarrerAsync(int port, string dossier, string utilisateur, string motDePasse)
    {
        Directory.CreateDirectory(dossier);
        var services = new ServiceCollection();
        services.Configure<DotNetFileSystemOptions>(o => o.RootPath = Path.GetFullPath(dossier));
        services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = port; });
        // Noms de fichiers en UTF-8 (RFC 2640), comme le client les envoie ; l'ASCII par défaut les abîme.
        services.Configure<FtpConnectionOptions>(o => o.DefaultEncoding = System.Text.Encoding.UTF8);
        services.AddSingleton<IMembershipProvider>(new Comptes(utilisateur, motDePasse));
        services.AddFtpServer(b => b.UseDotNetFileSystem());
        var serveur = new ServeurFtp(services.BuildServiceProvider());
        await serveur._hote.StartAsync(CancellationToken.None);
        return serveur;
    }

    public async ValueTask DisposeAsync()
    {
        await _hote.StopAsync(CancellationToken.None);
        await _services.DisposeAsync();
    }

    /// <summary>Un seul compte : celui passé au démarrage.</summary>
    private sealed class Comptes(string utilisateur, string motDePasse) : IMembershipProvider
    {
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
            => Task.FromResult(username == utilisateur && password == motDePasse
                ? new MemberValidationResult(MemberValidationStatus.AuthenticatedUser,
                    new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, username)], "ftp")))
                : new MemberValidationResult(MemberValidationStatus.InvalidLogin));
    }
}
