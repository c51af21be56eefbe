/*
 * Chooses a list-item template for club entries: a ClubViewModel gets ActiveClub or InactiveClub
 * depending on its IsActivated flag, and any other item gets Unknown.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class ClubListItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate ActiveClub { get; set; }

        public DataTemplate InactiveClub { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ClubViewModel itemViewModel)
            {
                // IsActivated is the only club state consulted, so a false value always picks the
                // inactive layout.
                if (!itemViewModel.IsActivated)
                    return InactiveClub;

                return ActiveClub;
            }

            return Unknown;
        }
    }
}
