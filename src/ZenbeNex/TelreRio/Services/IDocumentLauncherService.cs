using System.Threading.Tasks;

namespace ZenbeNex.TelreRio.Services
{
    /// <summary>
    /// Opens a file at a path with the app registered for the given media type.
    /// </summary>
    public interface IDocumentLauncherService
    {
        Task OpenDocumentAsync(string filePath, string mediaType);
    }
}
