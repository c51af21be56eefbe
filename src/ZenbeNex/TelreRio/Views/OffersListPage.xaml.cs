/*
 * Shows offers of one type: the constructor builds its page model from the type id, and each later
 * int route parameter re-filters OffersCollectionViewModel to that id.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
	public sealed partial class OffersListPage : AppContentPage
	{
		public OffersListPage (int offerTypeId) : base ("offers", offerTypeId)
		{
			InitializeComponent ();

			BindingContext = new OffersListPageModel (offerTypeId);
		}

		public override void UpdateRouteParameter (object routeParameter, object routeParameterData)
		{
			base.UpdateRouteParameter (routeParameter, routeParameterData);

			// Parameters that are not int get no filter change here, only the base handling.
			if (routeParameter is int offerTypeId) {

				OffersCollectionViewModel.ConfigureFilter (offerTypeId);
			}
		}
	}
}
