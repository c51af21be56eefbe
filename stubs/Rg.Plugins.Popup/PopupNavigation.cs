// Stand-in for Rg.Plugins.Popup's IPopupNavigation and PopupNavigation: a real stack of open popups.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>
        /// The open popups, the top one last.
        /// </summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public class PopupNavigation : IPopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> _instance =
            new Lazy<IPopupNavigation>(() => new PopupNavigation());

        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public static IPopupNavigation Instance => _instance.Value;

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        /// <summary>
        /// Puts the page on top with the application as its parent, so application resources and
        /// bindings resolve, and sends its appearing.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            _popupStack.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the top popup: it disappears, then loses its parent.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
                throw new InvalidOperationException("No popup in PopupStack");

            var page = _popupStack[_popupStack.Count - 1];
            _popupStack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;

            return Task.CompletedTask;
        }
    }
}
