/*
 * Loads the view's XAML at runtime, then binds the named fields to the elements that load creates.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Ext;
using ZenbeNex.TelreRio.Models.Offers;
using ZenbeNex.TelreRio.Services.Offers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views {
    public sealed partial class OffersListView : AppContentView {
        private void __InitComponentRuntime() {
            // This must run before the lookups below, because they find only elements that the
            // XAML load has already built.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(OffersListView));
            offersListView = this.FindByName<ZenbeNex.TelreRio.Controls.AppContentView>("offersListView");
            offersCollectionView = this.FindByName<global::Xamarin.Forms.CollectionView>("offersCollectionView");
        }
    }
}
