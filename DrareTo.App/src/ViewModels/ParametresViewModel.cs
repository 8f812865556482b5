/*
 * Edits the global settings record. LoadAsync fills the regional committee list, then copies the
 * stored parameters into bindable properties. The Enregistrer command reads the record again,
 * overwrites its fields from those properties and saves it. TesterConnexion opens and closes the
 * timing service connection to report the decoder state. The no-detection delay is not kept in the
 * repository record but in the injected PassageProcessingOptions instance, which is read on load
 * and written on save.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Comites;
using DrareTo.Application.Parametres;
using DrareTo.Application.Passages;
using DrareTo.Domain.Entities;
using DrareTo.Timing.Service;

namespace DrareTo.App.ViewModels;

/// <summary>
/// Onglet Paramètres GLOBAUX : configuration du décodeur (IP/port), options d'affichage
/// (logos, pied de page, zone d'émargement), Chrono Tag et journalisation. On y retrouve
/// aussi le Comité Régional lié à l'organisation en cours. Les EMAILS et les TRANSPONDEURS
/// ont chacun leur propre onglet.
/// </summary>
public partial class ParametresViewModel : ObservableObject, IAsyncLoad
{
    private readonly IParametresRepository _repo;
    private readonly IComiteRegionalRepository _comites;
    private readonly ITimingService _timing;
    /// <summary>
    /// Holds TempsNonDetection, which this view model reads and writes directly rather than through
    /// the repository.
    /// </summary>
    private readonly PassageProcessingOptions _passages;

    public ObservableCollection<ComiteRegional> Comites { get; } = new();

    [ObservableProperty]
    private bool _modeReseau;

    [ObservableProperty]
    private bool _voirLogoUci;

    [ObservableProperty]
    private string _piedDePage;

    /// <summary>
    /// These host and port defaults are also the fallbacks Enregistrer writes when the field is
    /// blank or the port is not positive.
    /// </summary>
    [ObservableProperty]
    private string _decoderHost = "192.168.0.10";

    [ObservableProperty]
    private int _decoderPort = 2008;

    [ObservableProperty]
    private int _tempsNonDetection = 30;

    [ObservableProperty]
    private string _etatDecodeur = string.Empty;

    [ObservableProperty]
    private bool _chronoTagActif = true;

    [ObservableProperty]
    private bool _voirLogoFfc = true;

    [ObservableProperty]
    private double _hauteurEmargementMm = 8;

    [ObservableProperty]
    private ComiteRegional? _comiteSelectionne;

    [ObservableProperty]
    private bool _logsActives = true;

    [ObservableProperty]
    private string _message = string.Empty;

    public ParametresViewModel(
        IParametresRepository repo,
        IComiteRegionalRepository comites,
        ITimingService timing,
        PassageProcessingOptions passages)
    {
        _repo = repo;
        _comites = comites;
        _timing = timing;
        _passages = passages;
    }

    public async Task LoadAsync()
    {
        var liste = await _comites.GetAllAsync();
        // Comites is filled before the parameters are read, because the committee pre-selection at
        // the end of LoadAsync searches this list.
        Comites.Clear();
        foreach (var c in liste) Comites.Add(c);

        var p = await _repo.GetAsync();
        // Any stored mode other than "Udp", in any letter case and including null, shows as false,
        // and Enregistrer then writes "Simule".
        ModeReseau = string.Equals(p.DecoderMode, "Udp", StringComparison.OrdinalIgnoreCase);
        DecoderHost = p.DecoderHost;
        DecoderPort = p.DecoderPort;
        VoirLogoFfc = p.VoirLogoFfc;
        VoirLogoUci = p.VoirLogoUci;
        PiedDePage = p.PiedDePage ?? string.Empty;
        HauteurEmargementMm = p.HauteurEmargementMm;
        ChronoTagActif = p.ChronoTagActif;
        LogsActives = p.LogsActives;
        // Converts to whole seconds by truncation, so a 30.9 s delay shows as 30.
        TempsNonDetection = (int)_passages.TempsNonDetection.TotalSeconds;

        // Pré-sélectionner le comité déjà enregistré.
        ComiteSelectionne = Comites.FirstOrDefault(c =>
            int.TryParse(c.Code, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code)
            && code == p.ComiteRegionalCode);
    }

    [RelayCommand]
    private async Task Enregistrer()
    {
        // Becomes null when nothing is selected or the code does not parse as an integer, so
        // saving then clears the stored committee; for example "12" gives 12 and "A1" gives null.
        var comiteCode = ComiteSelectionne is not null
            && int.TryParse(ComiteSelectionne.Code, NumberStyles.Integer, CultureInfo.InvariantCulture, out var c)
            ? (int?)c : null;

        // Reloads the current record, so any fields this tab does not edit keep their stored
        // values.
        var cur = await _repo.GetAsync();
        cur.DecoderMode = ModeReseau ? "Udp" : "Simule";
        cur.DecoderHost = string.IsNullOrWhiteSpace(DecoderHost) ? "192.168.0.10" : DecoderHost.Trim();
        cur.DecoderPort = DecoderPort <= 0 ? 2008 : DecoderPort;
        cur.VoirLogoFfc = VoirLogoFfc;
        cur.VoirLogoUci = VoirLogoUci;
        cur.PiedDePage = PiedDePage;
        cur.HauteurEmargementMm = HauteurEmargementMm;
        cur.ChronoTagActif = ChronoTagActif;
        cur.ComiteRegionalCode = comiteCode;
        cur.LogsActives = LogsActives;
        // Applied to the options object before SaveAsync runs, so it takes effect even if the save
        // then throws.
        _passages.TempsNonDetection = TimeSpan.FromSeconds(TempsNonDetection);

        await _repo.SaveAsync(cur);
        // Set only after SaveAsync returns; if the save throws, the previous message stays.
        Message = "Réglages enregistrés.";
    }

    [RelayCommand]
    private async Task TesterConnexion()
    {
        EtatDecodeur = "Test en cours…";
        try
        {
            // Connecting and then disconnecting at once checks reachability only; an exception
            // from either call is caught below.
            await _timing.ConnectAsync();
            await _timing.DisconnectAsync();
            EtatDecodeur = "✅ Connexion au décodeur réussie.";
        }
        catch (Exception ex)
        {
            // Shows the exception text as is, after a fixed failure prefix.
            EtatDecodeur = "❌ Échec : " + ex.Message;
        }
    }
}
