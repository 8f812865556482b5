using System.Threading.Tasks;

namespace DrareTo.App.ViewModels;

/// <summary>Vue-modèle chargé de façon asynchrone.</summary>
public interface IAsyncLoad
{
    /// <summary>
    /// Implementations load their data here after construction, so the constructor does not wait on
    /// I/O.
    /// </summary>
    Task LoadAsync();
}
