/*
 * Chooses a template for prize game list items: a PrizeGameViewModel gets the active or inactive
 * template depending on IsActivated, and anything else gets Unknown.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class PrizeGameListItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate ActivePrizeGame { get; set; }

        public DataTemplate InactivePrizeGame { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PrizeGameViewModel itemViewModel)
            {
                // When the view model is built by ClubsHelper, IsActivated is true only for an
                // Active member status.
                if (!itemViewModel.IsActivated)
                    return InactivePrizeGame;

                return ActivePrizeGame;
            }

            return Unknown;
        }
    }
}
