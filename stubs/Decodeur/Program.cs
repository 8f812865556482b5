// STAND-IN: replaces the UDP timing decoder (Parametres.DecoderHost/DecoderPort) for runs and
// trials on this machine. It is not the device: it speaks the project's own grammar through
// DrareTo.Timing.Parsing.ChronelecFrameParser, on 127.0.0.1 and the port given on the command line.
//   dotnet run --project stubs/Decodeur -- 2008
// It sends a status frame every second to the last sender, a passage frame for each chip number
// typed on standard input while its chrono runs (race time since START), holds one passage pending
// until ACK (the typed ones queue behind it), and obeys START / STOP / ETAT.
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using DrareTo.Timing.Frames;
using DrareTo.Timing.Parsing;

var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 2008;
var parser = new ChronelecFrameParser();
var verrou = new object();
var chrono = new Stopwatch();
var enAttente = new Queue<string>();
IPEndPoint? programme = null;
using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
using var arret = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; arret.Cancel(); };
Console.WriteLine($"Décodeur (stand-in) sur 127.0.0.1:{port}. Tapez un numéro de puce par ligne.");

void Envoyer(string texte)
{
    if (programme is null) return;
    socket.Send(parser.Encoder(texte), programme);
    Console.WriteLine($"-> {texte}");
}

string Statut() => parser.Formater(new StatusFrame
{
    Horloge = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
    TempsCourse = TimeSpan.FromMilliseconds((long)chrono.Elapsed.TotalMilliseconds),
    ChronoArrete = !chrono.IsRunning,
    Bruit = 0,
});

var reception = Task.Run(async () =>
{
    while (!arret.IsCancellationRequested)
    {
        UdpReceiveResult recu;
        try { recu = await socket.ReceiveAsync(arret.Token); }
        catch (OperationCanceledException) { return; }
        catch (SocketException) { continue; } // the program's port closed: wait for its return
        lock (verrou)
        {
            programme = recu.RemoteEndPoint;
            foreach (var commande in parser.LireCommandes(recu.Buffer))
            {
                Console.WriteLine($"<- {commande}");
                switch (commande)
                {
                    case ChronelecFrameParser.CommandeDemarrer when !chrono.IsRunning: chrono.Restart(); break;
                    case ChronelecFrameParser.CommandeArreter: chrono.Stop(); break;
                    case ChronelecFrameParser.CommandeAcquitter when enAttente.Count > 0:
                        enAttente.Dequeue();
                        if (enAttente.Count > 0) Envoyer(enAttente.Peek());
                        break;
                    case ChronelecFrameParser.CommandeEtat:
                        // A (re)connecting program also gets the passage it has not acknowledged.
                        Envoyer(Statut());
                        if (enAttente.Count > 0) Envoyer(enAttente.Peek());
                        break;
                }
            }
        }
    }
});

var statuts = Task.Run(async () =>
{
    using var minuterie = new PeriodicTimer(TimeSpan.FromSeconds(1));
    try
    {
        while (await minuterie.WaitForNextTickAsync(arret.Token))
            lock (verrou) Envoyer(Statut());
    }
    catch (OperationCanceledException) { }
});

_ = Task.Run(() =>
{
    while (Console.ReadLine() is { } ligne)
    {
        lock (verrou)
        {
            if (!chrono.IsRunning) { Console.WriteLine("Chrono arrêté : passage ignoré."); continue; }
            var texte = parser.Formater(new PassageFrame
            {
                NumeroTranspondeur = ligne.Trim(),
                TempsPassage = TimeSpan.FromMilliseconds((long)chrono.Elapsed.TotalMilliseconds),
                Boucle = BoucleType.Start,
            });
            if (parser.Analyser(texte) is not PassageFrame) { Console.WriteLine("Numéro de puce invalide (1 à 12 caractères)."); continue; }
            enAttente.Enqueue(texte);
            if (enAttente.Count == 1) Envoyer(texte);
            else Console.WriteLine($"En attente d'acquittement ({enAttente.Count - 1} devant).");
        }
    }
});

await Task.WhenAll(reception, statuts);
