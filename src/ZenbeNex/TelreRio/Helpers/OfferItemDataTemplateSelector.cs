/*
 * Chooses a template for offer list items by OfferTypeId (coupon, offer or news), with Unknown for
 * any other id or item type.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class OfferItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate Coupon { get; set; }
        public DataTemplate Offer { get; set; }
        public DataTemplate News { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is OfferViewModel itemViewModel)
            {
                // The switch has no default, so an id that equals none of the three
                // OfferTypesHelper constants leaves it and returns Unknown.
                switch (itemViewModel.OfferTypeId)
                {
                    case OfferTypesHelper.COUPON:
                        return Coupon;
                    case OfferTypesHelper.OFFER:
                        return Offer;
                    case OfferTypesHelper.NEWS:
                        return News;
                }
            }

            return Unknown;
        }
    }
}
