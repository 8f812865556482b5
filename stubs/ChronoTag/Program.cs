// STAND-IN: replaces the CF-609 chrono read by DrareTo.Timing.Chrono.ChronoTag (TCP, port 7000 by
// default) for runs and trials on this machine. It is not the device.
//   dotnet run --project stubs/ChronoTag -- 7000
// It listens on 127.0.0.1, accepts the program's connection and, for each line typed on standard
// input holding a channel number, sends one frame on that channel with the current time, in the
// layout AnalyseurTag reads: "TN", a sequence number, the channel at 13-14, then at 16 the time
// HHMMSS and the 10 ms counter, right-aligned in 11 characters.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrareTo.Timing.Chrono;

var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : ChronoTag.PortParDefaut;
var ecoute = new TcpListener(IPAddress.Loopback, port);
ecoute.Start();
Console.WriteLine($"Chrono CF-609 (stand-in) sur 127.0.0.1:{port}. Tapez un numéro de canal par ligne (4 = arrivée).");

var verrou = new object();
NetworkStream? flux = null;
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await ecoute.AcceptTcpClientAsync();
        lock (verrou)
        {
            flux?.Dispose();
            flux = client.GetStream();
        }
        Console.WriteLine($"Programme connecté depuis {client.Client.RemoteEndPoint}.");
    }
});

var numero = 0;
while (Console.ReadLine() is { } ligne)
{
    if (!int.TryParse(ligne.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var canal) || canal > 99)
    {
        Console.WriteLine("Canal attendu : un nombre de 0 à 99.");
        continue;
    }

    var t = DateTime.Now.TimeOfDay;
    var trame = string.Create(CultureInfo.InvariantCulture,
        $"{AnalyseurTag.Marqueur} {++numero:0000000000}{canal,2} {t.Hours,5:00}{t.Minutes:00}{t.Seconds:00}{t.Milliseconds / 10:00}\r\n");
    Console.WriteLine($"{AnalyseurTag.Analyser(trame)} : {trame.TrimEnd()}");
    lock (verrou)
    {
        if (flux is null) { Console.WriteLine("Aucun programme connecté."); continue; }
        try { flux.Write(Encoding.ASCII.GetBytes(trame)); }
        catch (IOException) { Console.WriteLine("Programme déconnecté."); flux = null; }
    }
}

ecoute.Stop();
