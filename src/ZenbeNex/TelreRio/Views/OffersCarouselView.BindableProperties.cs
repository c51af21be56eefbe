/*
 * Backs a carousel control with two bindable properties: an ItemsSource collection of offer view
 * models and a page-indicator view shown under the carousel. When ItemsSource is replaced,
 * propertyChanging detaches handlers from the old collection. propertyChanged then builds an
 * indicator sized to the new count and attaches a CollectionChanged handler, kept in
 * itemsCollectionChangedHandler. That handler rebuilds the indicator on every collection change
 * and hooks a PropertyChanged handler onto each added offer. The per-offer handler adjusts
 * loudspeaker state and display fields, drives the activity indicator, and rebinds the inner
 * CarouselView. Setting CarouselIndicatorsView swaps the indicator into
 * PindicatorsContainerLayout.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersCarouselView : ContentView
    {
        /// <summary>
        /// The CollectionChanged delegate attached to the current ItemsSource, stored so that
        /// propertyChanging can detach that same delegate instance from the old collection; it
        /// stays null until propertyChanged first runs.
        /// </summary>
        private NotifyCollectionChangedEventHandler itemsCollectionChangedHandler;

        /// <summary>
        /// The property callbacks reach named child elements such as CarouselView,
        /// ActivityIndicator and the indicator layouts, which InitializeComponent creates from the
        /// XAML, so they are only usable once construction has finished.
        /// </summary>
        public OffersCarouselView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Identifica a propriedade de itens do carrossel.
        /// A propriedade diz que tipo de objeto fica dentro desta coleção, e os elementos não podem ser nulos;
        /// quando setados, se o ItemsSource for nulo, a coleção é resetada e deve ser inicializada pelo usuário;
        /// o changed listener é definido no delegate abaixo.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(ObservableCollection<OfferViewModel>), typeof(OffersCarouselView), new ObservableCollection<OfferViewModel>(),
            defaultValueCreator:
                x => new ObservableCollection<OfferViewModel>(),
            coerceValue:
                (x, y) =>
                {
                    // valores nunca podem ser nulos
                    if (y is null)
                        return new ObservableCollection<OfferViewModel>();

                    // With this coercion the getter never returns null and propertyChanged always
                    // receives a collection: binding null, for example, stores a fresh empty
                    // collection whose count of 0 yields an empty indicator. defaultValueCreator
                    // also gives each control its own default collection rather than sharing the
                    // static default instance.
                    return y;
                },
            validateValue:
                (x, y) => y is ObservableCollection<OfferViewModel>,
            propertyChanging:
                (x, y, z) =>
                {
                    // In propertyChanging, x is the control, y is the collection about to be
                    // replaced and z is the incoming value; only y is used, to detach handlers
                    // before the swap.
                    var control = (OffersCarouselView)x;

                    // detecta a mudança de valor, para remover o change listener
                    if (y is ObservableCollection<OfferViewModel> valor)
                    {
                        // remove o listener de quando a coleção mudar
                        valor.CollectionChanged -= control.itemsCollectionChangedHandler;
                        valor.CollectionChanged -=
                        (sender, args) =>
                        {
                            // para as novas offers, remove o listener de mudança de propriedades individuais
                            foreach (var item in args.NewItems)
                                (item as OfferViewModel).PropertyChanged -=
                                (sender2, args2) =>
                                {
                                    // muda o alto falante toggle de acordo com o detalhe da oferta
                                    if (args2.PropertyName == nameof(OfferViewModel.Detail))
                                        if (item is OfferViewModel offer)
                                            if (offer.Detail != null)
                                                switch (offer.Detail.LoudSpeakerId)
                                                {
                                                    case Constants.LoudSpeakerAvailable:
                                                        offer.IsLoudSpeakerTurnedOn = false;
                                                        break;
                                                    case Constants.LoudSpeakerEnabled:
                                                        offer.IsLoudSpeakerTurnedOn = true;
                                                        break;
                                                }

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoEnabled))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerLogoEnabled = ((OfferViewModel)sender2).PartnerLogoEnabled;

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoUrl))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerLogoUrl = ((OfferViewModel)sender2).PartnerLogoUrl;

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerName))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerName = ((OfferViewModel)sender2).PartnerName;

                                    if (args2.PropertyName == nameof(OfferViewModel.PublicationTitle))
                                        if (item is OfferViewModel offer)
                                            offer.PublicationTitle = ((OfferViewModel)sender2).PublicationTitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Title))
                                        if (item is OfferViewModel offer)
                                            offer.Title = ((OfferViewModel)sender2).Title;

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoUrl))
                                        if (item is OfferViewModel offer)
                                            offer.BannerImageUrl = ((OfferViewModel)sender2).Detail.Banner.ImageUrl;

                                    if (args2.PropertyName == nameof(OfferViewModel.Subtitle))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Subtitle))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Content))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.IsLoadingDetail))
                                        control.ActivityIndicator.IsRunning = ((OfferViewModel)sender2).IsLoadingDetail;

                                    control.CarouselView.ItemsSource = null;
                                    control.CarouselView.ItemsSource = control.ItemsSource;
                                };
                        };
                    }
                },
            propertyChanged:
                (x, y, z) =>
                {
                    // In propertyChanged, x is the control, y is the previous collection and z is
                    // the new one already stored; the indicator is rebuilt from the stored value
                    // and the listener is attached to z.
                    var control = (OffersCarouselView)x;

                    // caso não seja nulo, define o indicador de quantidade como a quantidade de itens do carousel
                    if (x.GetValue(ItemsSourceProperty) is ObservableCollection<OfferViewModel> value)
                        control.CarouselIndicatorsView = new PageIndicatorsView(value.Count);

                    // adiciona o change listener à nova mudança
                    if (z is ObservableCollection<OfferViewModel> valor)
                    {
                        // inclui o listener de quando a coleção mudar
                        valor.CollectionChanged += control.itemsCollectionChangedHandler =
                        (sender, args) =>
                        {
                            // The indicator follows the item count as offers are added or removed.
                            control.CarouselIndicatorsView = new PageIndicatorsView(valor.Count);

                            // Remove and Reset notifications carry no NewItems, so for them only
                            // the indicator count is refreshed. For example, clearing three offers
                            // raises Reset, the indicator becomes PageIndicatorsView(0) and no
                            // offer handlers are touched.
                            if (args.NewItems == null)
                                return;

                            // para as novas offers, adiciona o listener de mudança de propriedades individuais
                            foreach (var item in args.NewItems)
                                (item as OfferViewModel).PropertyChanged +=
                                (sender2, args2) =>
                                {
                                    // muda o alto falante toggle de acordo com o detalhe da oferta
                                    if (args2.PropertyName == nameof(OfferViewModel.Detail))
                                        if (item is OfferViewModel offer)
                                            if (offer.Detail != null)
                                                switch (offer.Detail.LoudSpeakerId)
                                                {
                                                    // Each foreach iteration captures its own item, so
                                                    // every handler refers to the offer it was attached
                                                    // to. A LoudSpeakerId equal to LoudSpeakerAvailable
                                                    // turns the toggle off and LoudSpeakerEnabled turns
                                                    // it on; any other id, or a null Detail, leaves
                                                    // IsLoudSpeakerTurnedOn as it was.
                                                    case Constants.LoudSpeakerAvailable:
                                                        offer.IsLoudSpeakerTurnedOn = false;
                                                        break;
                                                    case Constants.LoudSpeakerEnabled:
                                                        offer.IsLoudSpeakerTurnedOn = true;
                                                        break;
                                                }

                                    // For each listed property name, the value read from the
                                    // sender of the notification is written onto the captured
                                    // offer.
                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoEnabled))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerLogoEnabled = ((OfferViewModel)sender2).PartnerLogoEnabled;

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoUrl))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerLogoUrl = ((OfferViewModel)sender2).PartnerLogoUrl;

                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerName))
                                        if (item is OfferViewModel offer)
                                            offer.PartnerName = ((OfferViewModel)sender2).PartnerName;

                                    if (args2.PropertyName == nameof(OfferViewModel.PublicationTitle))
                                        if (item is OfferViewModel offer)
                                            offer.PublicationTitle = ((OfferViewModel)sender2).PublicationTitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Title))
                                        if (item is OfferViewModel offer)
                                            offer.Title = ((OfferViewModel)sender2).Title;

                                    // A PartnerLogoUrl change also copies the banner image from
                                    // the sender's Detail, so Detail and its Banner must both be
                                    // non-null whenever PartnerLogoUrl changes, or this line
                                    // throws.
                                    if (args2.PropertyName == nameof(OfferViewModel.PartnerLogoUrl))
                                        if (item is OfferViewModel offer)
                                            offer.BannerImageUrl = ((OfferViewModel)sender2).Detail.Banner.ImageUrl;

                                    if (args2.PropertyName == nameof(OfferViewModel.Subtitle))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Subtitle))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    if (args2.PropertyName == nameof(OfferViewModel.Content))
                                        if (item is OfferViewModel offer)
                                            offer.Subtitle = ((OfferViewModel)sender2).Subtitle;

                                    // A single activity indicator is shared by all offers, so it
                                    // reflects whichever offer last reported an IsLoadingDetail
                                    // change.
                                    if (args2.PropertyName == nameof(OfferViewModel.IsLoadingDetail))
                                        control.ActivityIndicator.IsRunning = ((OfferViewModel)sender2).IsLoadingDetail;

                                    // This runs after every property change of any subscribed
                                    // offer, whatever its name. The source is set to null first
                                    // because assigning the same collection reference again would
                                    // not register as a change, and the carousel would not rebind
                                    // its items.
                                    control.CarouselView.ItemsSource = null;
                                    control.CarouselView.ItemsSource = control.ItemsSource;
                                };
                        };
                    }
                });

        /// <summary>
        /// Converte a Bindable Property retornando a cast para o tipo da propriedade em questão
        /// </summary>
        public ObservableCollection<OfferViewModel> ItemsSource
        {
            // The cast cannot fail and never yields null, because validateValue accepts only this
            // collection type and coercion replaces null with an empty collection.
            get => (ObservableCollection<OfferViewModel>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Identifica a propriedade do indicador de páginas do carrossel.
        /// </summary>
        public static readonly BindableProperty CarouselIndicatorsViewProperty =
            BindableProperty.Create(nameof(CarouselIndicatorsView), typeof(PageIndicatorsView), typeof(OffersCarouselView), new PageIndicatorsView(0),
            defaultValueCreator:
                x => new PageIndicatorsView(0),
            coerceValue:
                (x, y) =>
                {
                    // valores nunca podem ser nulos
                    if (y is null)
                        return new PageIndicatorsView(0);

                    // As with ItemsSource, null becomes an empty PageIndicatorsView(0), so the
                    // getter always returns a view and propertyChanged always reaches the layout
                    // update below.
                    return y;
                },
            validateValue:
                (x, y) => y is PageIndicatorsView,
            propertyChanged:
                (x, y, z) =>
                {
                    // Coercion guarantees z is a PageIndicatorsView, so in practice this branch
                    // runs on every change. y holds the previous indicator, or the default
                    // instance on the first change.
                    if (z is PageIndicatorsView view)
                    {
                        var control = (OffersCarouselView)x;

                        // Any children left in the stack layout are cleared before the new
                        // indicator is placed in the container layout.
                        control.PindicatorsStackLayout.Children.Clear();
                        // Taking out the previous indicator stops indicators from piling up in the
                        // container, since ItemsSource changes create a new view each time.
                        if (y is PageIndicatorsView oldView)
                            control.PindicatorsContainerLayout.Children.Remove(oldView);
                        // Removing the view before adding it ensures the container holds this
                        // instance at most once.
                        control.PindicatorsContainerLayout.Children.Remove(view);
                        control.PindicatorsContainerLayout.Children.Add(view);
                        // The container is shown only after an indicator has been placed in it,
                        // even when that indicator has a count of 0.
                        control.PindicatorsContainerLayout.IsVisible = true;
                    }
                });

        /// <summary>
        /// Converte a Bindable Property retornando a cast para o tipo da propriedade em questão
        /// </summary>
        public PageIndicatorsView CarouselIndicatorsView
        {
            // Never null, because validation and coercion keep every stored value a
            // PageIndicatorsView.
            get => (PageIndicatorsView)GetValue(CarouselIndicatorsViewProperty);
            set => SetValue(CarouselIndicatorsViewProperty, value);
        }
    }
}
