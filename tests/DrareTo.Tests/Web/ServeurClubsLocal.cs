using DrareTo.Stubs.ServeurClubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;

namespace DrareTo.Tests.Web;

/// <summary>stubs/ServeurClubs démarré dans le test sur 127.0.0.1, port libre.</summary>
internal sealed class ServeurClubsLocal : IAsyncDisposable
{
    private readonly WebApplication _app;

    private ServeurClubsLocal(WebApplication app) => _app = app;

    /// <summary>
    /// Read after StartAsync, when the address carries the port actually bound instead of 0.
    /// </summary>
    public string Url => _app.Urls.First();

    /// <summary>Configuration du programme pointée sur ce serveur (Api:BaseUrl, Activation:Url).</summary>
    public IConfiguration Config => new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
    {
        ["Api:BaseUrl"] = Url,
        ["Activation:Url"] = Url + "/licence/activation",
    }).Build();

    public static async Task<ServeurClubsLocal> DemarrerAsync()
    {
        // Port 0 lets the system pick a free port, so several servers can run side by side.
        // Warning keeps the test output quiet.
        var app = ServeurClubsApp.Construire(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        return new ServeurClubsLocal(app);
    }

    public async ValueTask DisposeAsync()
    {
        // The host is stopped before it is disposed.
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
