using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class MainMenuItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate Basic { get; set; }
        public DataTemplate Separator { get; set; }

        /// <summary>
        /// Routable and Executable items share one layout; only Separator differs. A new
        /// MenuItemType value shows as Unknown until it is added here.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is MenuItemViewModel itemViewModel)
            {
                switch (itemViewModel.ItemType)
                {
                    case Models.MenuItemType.Separator:
                        return Separator;
                    case Models.MenuItemType.Routable:
                    case Models.MenuItemType.Executable:
                        return Basic;
                    default:
                        break;
                }
            }

            return Unknown;
        }
    }
}
