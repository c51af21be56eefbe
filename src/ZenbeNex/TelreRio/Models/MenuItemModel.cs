/*
 * Describes one entry of a menu: a routable item with a title, glyph and route, a command item, or
 * a separator.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Models
{
    public class MenuItemModel
    {
        private static MenuItemModel _separator;

        public static MenuItemModel Separator;

        public MenuItemType ItemType { get; set; } = MenuItemType.Routable;

        public string Title { get; set; }

        public string Glyph { get; set; }

        public string RouteName { get; set; }

        public object RouteParameter { get; set; }

        public Command ExecuteCommand { get; set; }

        /// <summary>
        /// Runs once per app domain. It builds a single separator instance and assigns it to both
        /// static fields, so every menu shares that object.
        /// </summary>
        static MenuItemModel()
        {
            var s = _separator;

            if (s == null)
            {
                s = new MenuItemModel
                {
                    ItemType = MenuItemType.Separator
                };
            }

            _separator = s;

            Separator = s;
        }
    }
}
