using System;
using System.Runtime;
using System.Windows;
using Velopack;

namespace DrareTo.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack intercepte le lancement pour les
        // événements d'installation (install/update/etc.) AVANT de démarrer
        // l'application WPF. Doit être fait en premier.
        VelopackApp.Build().Run();

        // Démarrage WPF explicite.
        var app = new App();
        // Loads App.xaml resources, needed because Main is explicit rather than generated.
        app.InitializeComponent();
        app.Run();
    }
}
