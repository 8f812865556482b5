using DrareTo.Application.Classements;

namespace DrareTo.Application.Reporting;

/// <summary>Communiqué de course (IReporting.pas FichierCommuniquéTomuss/CallGenereCommunique).
/// `faitsDeCourse` : texte libre saisi manuellement (Parametrage.ComplementCommunique).</summary>
public interface ICommuniqueReport
{
    /// <summary>
    /// communique and faitsDeCourse are separate: the second is free text typed by hand.
    /// </summary>
    byte[] Generer(EnTeteClassement entete, string communique, string faitsDeCourse);
}
