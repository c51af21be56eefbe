using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace ZenbeNex.TelreRio.Extensions
{
    public static class PopupNavigationExtensions
    {
        /// <summary>
        /// True when the topmost popup is a TPage.
        /// </summary>
        public static bool HasOnTop<TPage>(this IPopupNavigation popupNavigation) where TPage : PopupPage
        {
            return popupNavigation.PopupStack.LastOrDefault() is TPage;
        }

        /// <summary>
        /// Pops the topmost popup only when it is a TPage, so no other popup is closed by mistake;
        /// otherwise does nothing.
        /// </summary>
        public static Task TryPopAsync<TPage>(this IPopupNavigation popupNavigation, bool animated = true) where TPage : PopupPage
        {
            return popupNavigation.HasOnTop<TPage>() ? popupNavigation.PopAsync(animated) : Task.CompletedTask;
        }
    }
}
