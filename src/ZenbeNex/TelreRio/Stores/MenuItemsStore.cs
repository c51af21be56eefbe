using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using ZenbeNex.TelreRio.Views;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Stores
{
    /// <summary>
    /// Storeage for MenuItems - both local and downloaded from server
    /// </summary>
    public class MenuItemsStore
    {
        private static MenuItemsStore _instance;

        /// <summary>
        /// Virtual entries carry only a RouteName, with no title or glyph. The separator is the
        /// shared MenuItemModel.Separator instance, not a new object.
        /// </summary>
        private readonly List<MenuItemModel> _items =
            new List<MenuItemModel>(new[]
            {
                new MenuItemModel{ Title = "Moji podaci", Glyph = "\ue962", RouteName = "administration" },
                new MenuItemModel{ ItemType = MenuItemType.Virtual, RouteName = "_main" },
                new MenuItemModel{ ItemType = MenuItemType.Virtual, RouteName = "_info" },
                MenuItemModel.Separator,
                new MenuItemModel{ ItemType = MenuItemType.Executable, Title = "Odjava", Glyph ="\ue926", ExecuteCommand = new Command(async() => await NavigationHelper.GoToGuestRoot(true))}
            });

        /// <summary>
        /// Returned by GetAdministrationItems. The first entry has the same title and glyph as the
        /// administration entry above but routes to profile.
        /// </summary>
        private readonly List<MenuItemModel> _administrationItems =
            new List<MenuItemModel>(new[]
            {
                new MenuItemModel{ Title = "Moji podaci", Glyph = "\ue962", RouteName = "profile" },
                new MenuItemModel{ Title = "Moja obitelj", Glyph = "\ue90a", RouteName = "family" },
                new MenuItemModel{ Title = "Kanali komunikacije", Glyph = "\ue922", RouteName = "communication" },
                new MenuItemModel{ Title = "Promjena lozinke", Glyph = "\ue925", RouteName = "change_password" },
                new MenuItemModel{ Title = "Iščlanjenje iz programa", Glyph = "\ue99d", RouteName = "account_suspend"}
            });

        private readonly CodebookStore _codebookStore = CodebookStore.Instance;

        public MenuItemsStore()
        {

        }

        /// <summary>
        /// The constructor is public, so other instances with their own lists and commands can also
        /// be created.
        /// </summary>
        public static MenuItemsStore Instance => _instance ?? (_instance = new MenuItemsStore());

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public IEnumerable<MenuItemModel> GetItems() => _items;

        public IEnumerable<MenuItemModel> GetAdministrationItems() => _administrationItems;

        public async Task<IEnumerable<MenuItemModel>> GetVirtualItems(string groupId)
        {
            var menuItems = await _codebookStore.GetMenuItems(groupId);
            // Only a Type of "separator" maps to a separator; any other or missing Type becomes
            // Routable, as the codebook items carry a route and no command. A null codebook result
            // gives an empty sequence. Selection is deferred, so new models are built on each
            // enumeration.
            return menuItems?.Select(x => new MenuItemModel
            {
                ItemType = x.Type == "separator" ? MenuItemType.Separator : MenuItemType.Routable,
                Title = x.Title,
                Glyph = x.Glyph,
                RouteName = x.RouteName,
                RouteParameter = x.RouteParameter,
            }) ?? Array.Empty<MenuItemModel>();
        }
    }
}
