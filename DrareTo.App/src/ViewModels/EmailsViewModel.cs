/*
 * Manages a list of email contacts through a single edit form. Choosing a contact copies it into
 * the form fields, but only while no edit is in progress. Nouveau and Modifier start editing, and
 * Enregistrer or Annuler end it. After every save, delete or import, the list is reloaded from the
 * repository, and each command reports its result in Message. Contacts can also be imported from a
 * semicolon-separated CSV file, which replaces the whole list, or exported to one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using DrareTo.Application.Parametres;
using DrareTo.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace DrareTo.App.ViewModels;

public partial class EmailsViewModel : ObservableObject, IAsyncLoad
{
    private readonly IAdresseMailRepository _repo;

    public ObservableCollection<AdresseMail> Contacts { get; } = new();

    /// <summary>
    /// Changing this also refreshes PeutModifier.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutModifier))]
    private AdresseMail? _selection;

    [ObservableProperty] private int _id;
    [ObservableProperty] private string _nom = string.Empty;
    [ObservableProperty] private string _mail = string.Empty;
    [ObservableProperty] private string? _type;
    /// <summary>
    /// While this is true, a new selection does not overwrite the form. Changing it also refreshes
    /// both Peut* flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PeutNouveau))]
    [NotifyPropertyChangedFor(nameof(PeutModifier))]
    private bool _enEdition;
    [ObservableProperty] private string _message = string.Empty;

    public EmailsViewModel(IAdresseMailRepository repo) => _repo = repo;

    public bool PeutNouveau => !EnEdition;
    public bool PeutModifier => !EnEdition && Selection is not null;

    public async Task LoadAsync()
    {
        Contacts.Clear();
        foreach (var c in await _repo.GetAllAsync())
            Contacts.Add(c);
    }

    partial void OnSelectionChanged(AdresseMail? value)
    {
        if (value is null || EnEdition)
            return;
        Id = value.Id;
        Nom = value.Nom;
        Mail = value.Mail;
        Type = value.Type;
    }

    [RelayCommand]
    private void Nouveau()
    {
        // Clearing the selection reaches OnSelectionChanged with null, which returns at once, so
        // the resets below take effect. An Id of 0 marks a new contact.
        Selection = null;
        Id = 0;
        Nom = string.Empty;
        Mail = string.Empty;
        Type = null;
        EnEdition = true;
        Message = "Nouveau contact.";
    }

    [RelayCommand]
    private void Modifier()
    {
        if (Selection is null)
            return;
        Id = Selection.Id;
        Nom = Selection.Nom;
        Mail = Selection.Mail;
        Type = Selection.Type;
        EnEdition = true;
        Message = "Modification du contact.";
    }

    [RelayCommand]
    private async Task Enregistrer()
    {
        if (string.IsNullOrWhiteSpace(Nom) || string.IsNullOrWhiteSpace(Mail))
        {
            Message = "Nom et e-mail obligatoires.";
            return;
        }

        var mail = Mail.Trim();
        // The email must be unique, ignoring case, among contacts other than the one being edited.
        // A new contact has Id 0, so it is compared against all existing contacts, assuming stored
        // ids are never 0.
        if (Contacts.Any(c => c.Id != Id &&
                              string.Equals(c.Mail, mail, StringComparison.OrdinalIgnoreCase)))
        {
            Message = "Cet e-mail existe déjà dans la liste.";
            return;
        }

        await _repo.SaveAsync(new AdresseMail
        {
            Id = Id,
            Nom = Nom.Trim(),
            Mail = mail,
            Type = Type?.Trim()
        });
        // Reloads from the repository so the list matches what was stored, then ends the edit.
        await LoadAsync();
        EnEdition = false;
        Message = "Contact enregistré.";
    }

    [RelayCommand]
    private async Task Supprimer()
    {
        if (Selection is null)
        {
            Message = "Sélectionnez un contact.";
            return;
        }

        // Deletes the selected contact even if an edit is in progress, then clears the form.
        await _repo.DeleteAsync(Selection.Id);
        await LoadAsync();
        EnEdition = false;
        Id = 0;
        Nom = string.Empty;
        Mail = string.Empty;
        Type = null;
        Message = "Contact supprimé.";
    }

    [RelayCommand]
    private void Annuler()
    {
        EnEdition = false;
        // Restores the form from the selection, or empties it when nothing is selected.
        if (Selection is not null)
        {
            Id = Selection.Id;
            Nom = Selection.Nom;
            Mail = Selection.Mail;
            Type = Selection.Type;
        }
        else
        {
            Id = 0;
            Nom = string.Empty;
            Mail = string.Empty;
            Type = null;
        }

        Message = "Saisie annulée.";
    }

    [RelayCommand]
    private async Task Importer()
    {
        var dlg = new OpenFileDialog { Filter = "CSV (*.csv)|*.csv|Tous (*.*)|*.*" };
        if (dlg.ShowDialog() != true)
            return;

        var lignes = await File.ReadAllLinesAsync(dlg.FileName);
        var contacts = new List<AdresseMail>();
        foreach (var raw in lignes)
        {
            // Columns are Nom;Mail;Type, with Type optional. Lines with fewer than two columns are
            // skipped. Quoted fields are not handled.
            var cols = raw.Split(';');
            if (cols.Length < 2)
                continue;
            // Skips a header row whose first cell is exactly "Nom" in any case. A cell with a
            // leading space is not treated as a header.
            if (cols[0].Equals("Nom", StringComparison.OrdinalIgnoreCase))
                continue;
            contacts.Add(new AdresseMail
            {
                Nom = cols[0].Trim(),
                Mail = cols[1].Trim(),
                Type = cols.Length > 2 ? cols[2].Trim() : null
            });
        }

        // Replaces every stored contact with the rows read from the file. The count it returns is
        // shown in the message.
        var n = await _repo.ReplaceAllAsync(contacts);
        await LoadAsync();
        Message = $"{n} contact(s) importé(s).";
    }

    [RelayCommand]
    private async Task Exporter()
    {
        var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = "emails.csv" };
        if (dlg.ShowDialog() != true)
            return;
        // Writes the in-memory list, not the repository, with a header row and "\n" line endings.
        // A null Type adds nothing, so the line ends with a trailing ';'.
        var sb = new StringBuilder("Nom;Mail;Type\n");
        foreach (var c in Contacts)
            sb.Append(c.Nom).Append(';').Append(c.Mail).Append(';').Append(c.Type).Append('\n');
        // UTF8Encoding(true) writes a byte order mark at the start of the file.
        await File.WriteAllTextAsync(dlg.FileName, sb.ToString(), new UTF8Encoding(true));
        Message = $"Exporté : {dlg.FileName}";
    }
}
