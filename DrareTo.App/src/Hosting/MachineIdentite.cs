using Microsoft.Win32;
using System.Security.Cryptography;
using System.Text;

namespace DrareTo.App.Hosting;

/// <summary>
/// Identité de la machine : empreinte SHA-256 tronquée du <c>MachineGuid</c>,
/// ou à défaut du nom de la machine. La valeur brute n'est jamais renvoyée.
/// </summary>
public static class MachineIdentite
{
    public static string Empreinte()
    {
        try
        {
            // On a 32-bit process this registry path may be redirected; if the value is missing or
            // empty, the machine name is used instead.
            using var cle = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            var guid = cle?.GetValue("MachineGuid") as string;
            if (!string.IsNullOrEmpty(guid))
            {
                return Hacher(guid);
            }
        }
        catch
        {
        }

        return Hacher(Environment.MachineName);
    }

    private static string Hacher(string valeur) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(valeur)))[..16];
}
