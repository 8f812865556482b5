using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareTo.Application.Transpondeurs;
using DrareTo.Domain.Entities;

namespace DrareTo.App.ViewModels;

/// <summary>Ajout / modification d'un transpondeur (n° + n° de saisie rapide optionnel).</summary>
public partial class TranspondeurEditViewModel : ObservableObject
{
    private readonly ITranspondeurRepository _repo;
    private int _id;
    private bool _ajout;
    private HashSet<string> _numerosExistants = new(StringComparer.OrdinalIgnoreCase);

    [ObservableProperty] private int? _numeroRapide;
    [ObservableProperty] private string _numero = string.Empty;     // n° inscrit sur le boîtier
    [ObservableProperty] private string _message = string.Empty;

    public TranspondeurEditViewModel(ITranspondeurRepository repo)
    {
        _repo = repo;
    }

    public event EventHandler<bool>? CloseRequested;   // résultat dialogue
    public event EventHandler? FocusNumeroRequested;   // enchaînement : focus saisie rapide
    public event EventHandler? Saved;                  // un enregistrement a eu lieu (rafraîchir la liste)

    public string Titre => _id == 0 ? "Nouveau transpondeur" : "Modifier le transpondeur";

    public void Init(Transpondeur? t, int numeroRapideDepart, IEnumerable<string> numerosExistants)
    {
        // A fresh case-insensitive set is built on each open, so numbers added in a previous
        // session of this dialog do not leak in.
        _numerosExistants = new HashSet<string>(numerosExistants, StringComparer.OrdinalIgnoreCase);
        _ajout = false;
        if (t is null)
        {
            _id = 0;
            NumeroRapide = numeroRapideDepart;
            Numero = string.Empty;
        }
        else
        {
            _id = t.Id;
            NumeroRapide = t.NumeroRapide;
            Numero = t.Numero;
            // The current number is dropped from the duplicate set so saving an unchanged number
            // in edit mode is not rejected.
            _numerosExistants.Remove(t.Numero);   // la valeur en cours ne compte pas comme doublon
        }
        Message = string.Empty;
        OnPropertyChanged(nameof(Titre));
    }

    [RelayCommand]
    private async Task Valider()
    {
        var num = Numero?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(num)) { Message = "Le n° de transpondeur est obligatoire."; return; }
        // The duplicate check ignores case and surrounding spaces, matching how the import
        // deduplicates.
        if (_numerosExistants.Contains(num)) { Message = "Ce n° de transpondeur existe déjà."; return; }

        await _repo.SaveAsync(new Transpondeur { Id = _id, Numero = num, NumeroRapide = NumeroRapide });
        Saved?.Invoke(this, EventArgs.Empty);

        // Only an edit closes the dialog; an addition keeps it open for the next chip.
        if (_id != 0)                                  // modification : on ferme
        {
            CloseRequested?.Invoke(this, true);
            return;
        }

        // Ajout : enchaînement — n° rapide suivant, puis retour à la saisie.
        _ajout = true;
        // The just-saved number joins the set so the next entry in the same chained session cannot
        // repeat it.
        _numerosExistants.Add(num);
        // A null quick number restarts at 1; for example, 12 becomes 13 for the next chip.
        NumeroRapide = (NumeroRapide ?? 0) + 1;
        Numero = string.Empty;
        Message = $"Transpondeur ajouté. N° rapide suivant : {NumeroRapide}.";
        FocusNumeroRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Annuler()
    {
        // Cancelling after one or more chained additions still returns true, so the caller reloads
        // the list.
        CloseRequested?.Invoke(this, _ajout);   // des ajouts déjà enregistrés comptent comme un résultat
    }
}
