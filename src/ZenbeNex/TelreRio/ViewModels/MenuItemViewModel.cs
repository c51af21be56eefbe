/*
 * Holds one navigation menu entry for binding, copied once from a MenuItemModel; only BadgeText
 * raises change notification, so it is the one value that can change on screen after construction.
 */
using ZenbeNex.TelreRio.Models;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class MenuItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Entries made with the parameterless constructor stay routable unless ItemType is set.
        /// </summary>
        public MenuItemType ItemType { get; set; } = MenuItemType.Routable;

        private string _badgeText;

        public MenuItemViewModel() { }

        /// <summary>
        /// Copies every field of the model, so a null model throws NullReferenceException here.
        /// </summary>
        public MenuItemViewModel(MenuItemModel model) : this()
        {
            ItemType = model.ItemType;
            Title = model.Title;
            Glyph = model.Glyph;
            RouteName = model.RouteName;
            RouteParameter = model.RouteParameter;
            ExecuteCommand = model.ExecuteCommand;
        }

        //
        //  Basic
        //

        public string Glyph { get; set; }

        public string BadgeText
        {
            get { return _badgeText; }
            set { SetProperty(ref _badgeText, value); }
        }

        public string RouteName { get; set; }

        public object RouteParameter { get; set; }

        public Command ExecuteCommand { get; set; }
    }
}
