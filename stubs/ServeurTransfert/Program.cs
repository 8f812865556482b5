// Stand-in start command for the transfer servers (FTP deposit and mail) that TransfertAura uses:
//   dotnet run --project stubs/ServeurTransfert -- <ftp port> <ftp folder> <ftp user> <ftp password> <smtp port> <smtp folder>
// Both listen on 127.0.0.1 until Ctrl+C (SIGINT) or SIGTERM.
using System.Runtime.InteropServices;
using DrareTo.Stubs.ServeurTransfert;

if (args.Length != 6)
{
    Console.Error.WriteLine("usage: ServeurTransfert <port ftp> <dossier ftp> <utilisateur ftp> <mot de passe ftp> <port smtp> <dossier smtp>");
    return 2;
}
await using var ftp = await ServeurFtp.DemarrerAsync(int.Parse(args[0]), args[1], args[2], args[3]);
await using var smtp = ServeurSmtp.Demarrer(int.Parse(args[4]), args[5]);
var fin = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; fin.TrySetResult(); });
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; fin.TrySetResult(); });
Console.WriteLine($"FTP sur 127.0.0.1:{args[0]} -> {args[1]} ; SMTP sur 127.0.0.1:{args[4]} -> {args[5]}. Ctrl+C pour arrêter.");
await fin.Task;
return 0;
