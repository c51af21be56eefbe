/*
 * Lets a view load its content asynchronously when asked, rather than at construction.
 */
using System.Threading.Tasks;

namespace ZenbeNex.TelreRio.Controls
{
    public interface ILazyView
    {
        Task LoadContentAsync();
    }
}
