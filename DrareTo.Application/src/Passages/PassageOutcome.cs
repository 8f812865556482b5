namespace DrareTo.Application.Passages;

/// <summary>Issue de l'enregistrement d'un relevé (logique R014/R015 + détection de doublon).</summary>
public enum PassageOutcome
{
    /// <summary>Relevé net d'un transpondeur affecté à un engagé.</summary>
    Saved,
    /// <summary>Relevé net d'un transpondeur non affecté.</summary>
    SavedUnknownTransponder,
    /// <summary>Doublon : relevé identique dans l'intervalle d'anti-rebond (ignoré).</summary>
    Duplicate,
    /// <summary>Passage en mode Test : enregistré mais exclu du classement.</summary>
    Test,
    /// <summary>Passage à ignorer (IGN) : le relevé n'est pas enregistré.</summary>
    Ignore
}
