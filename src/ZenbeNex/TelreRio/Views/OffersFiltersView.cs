/*
 * Builds the offer filter panel in code: it sets a new view model as binding context, adds a
 * dashed separator style and two chip templates to Resources, then lays out a three-row grid. The
 * grid holds a horizontal row of offer type chips, a scrolling list of partner, category and
 * "other" chips, and a confirm button bound to ConfirmCommand. Every chip section binds through
 * SelectedOfferType, so picking another offer type refills them.
 */
namespace ZenbeNex.TelreRio.Views
{
    using System;

    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    using XamarinBackgroundKit.MarkupExtensions;

    public partial class OffersFiltersView : ContentView
    {
        private ContentView offersFiltersView;

        /// <summary>
        /// Resources must be added before CreateSeparator and CreateFilterItemsLayout run, because
        /// both read entries by key and would fail on a missing one.
        /// </summary>
        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("offersFiltersView", this);
            if (this.StyleId == null)
            {
                this.StyleId = "offersFiltersView";
            }

            this.offersFiltersView = this;

            this.BindingContext = new ZenbeNex.TelreRio.ViewModels.OffersFiltersViewModel();

            this.Resources.Add("SeparatorLine", new Style(typeof(ZenbeNex.TelreRio.Controls.AppMaterialContentView))
            {
                Setters =
                {
                    new Setter()
                    {
                        Property = XamarinBackgroundKit.Controls.MaterialContentView.BackgroundProperty,
                        Value = ((IMarkupExtension<XamarinBackgroundKit.Controls.Background>)new BgProviderExtension()
                        {
                            Color = Color.Transparent,
                            BorderWidth = 1,
                            BorderColor = new Color(0.6941176652908325, 0.6941176652908325, 0.6941176652908325, 1),
                            DashWidth = new OnPlatform<double>()
                            {
                                Platforms =
                                {
                                    new On() { Platform = new[] { Device.Android }, Value = 3d },
                                    new On() { Platform = new[] { Device.iOS }, Value = 2d },
                                },
                            },
                            DashGap = new OnPlatform<double>()
                            {
                                Platforms =
                                {
                                    new On() { Platform = new[] { Device.Android }, Value = 3d },
                                    new On() { Platform = new[] { Device.iOS }, Value = 4d },
                                },
                            },
                        }).ProvideValue(null),
                    },
                },
            });

            this.Resources.Add("filterItemDataTemplate", new DataTemplate(this.LoadFilterItemTemplate));

            this.Resources.Add("otherFilterItemDataTemplate", new DataTemplate(this.LoadOtherFilterItemTemplate));

            var offerTypesLayout = new StackLayout()
            {
                Padding = new Thickness(15, 0, 15, 10),
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
            };
            offerTypesLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("OfferTypes"));
            CompressedLayout.SetIsHeadless(offerTypesLayout, true);
            BindableLayout.SetItemTemplate(offerTypesLayout, new DataTemplate(this.LoadOfferTypeTemplate));

            var otherLayout = this.CreateFilterItemsLayout("SelectedOfferType.Other", new Thickness(15, 15, 15, 0), "otherFilterItemDataTemplate");
            otherLayout.JustifyContent = FlexJustify.Center;

            var filtersLayout = new StackLayout()
            {
                Spacing = 0,
                Children =
                {
                    this.CreateSeparator("SelectedOfferType.Partners.Count"),
                    this.CreateFilterItemsLayout("SelectedOfferType.Partners", new Thickness(15, 15, 15, 10), "filterItemDataTemplate"),
                    this.CreateSeparator("SelectedOfferType.Categories.Count"),
                    this.CreateFilterItemsLayout("SelectedOfferType.Categories", new Thickness(15, 15, 15, 10), "filterItemDataTemplate"),
                    this.CreateSeparator("SelectedOfferType.Other.Count"),
                    otherLayout,
                },
            };
            CompressedLayout.SetIsHeadless(filtersLayout, true);

            var scrollView = new ScrollView()
            {
                Content = filtersLayout,
            };
            Grid.SetRow(scrollView, 1);

            var confirmButton = new ZenbeNex.TelreRio.Controls.AppMaterialContentButton()
            {
                Margin = new Thickness(50, 15, 50, 0),
                Style = (Style)Application.Current.Resources["PrimaryContentButton"],
                VerticalOptions = LayoutOptions.End,
            };
            Grid.SetRow(confirmButton, 2);
            confirmButton.SetBinding(XamarinBackgroundKit.Controls.MaterialContentView.ClickedCommandProperty, new Binding("ConfirmCommand"));
            confirmButton.SetValue(ZenbeNex.TelreRio.Controls.AppMaterialContentButton.TextProperty, "Filtriraj");

            var grid = new Grid()
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = GridLength.Auto,
                    },
                    new RowDefinition()
                    {
                        Height = GridLength.Star,
                    },
                    new RowDefinition()
                    {
                        Height = GridLength.Auto,
                    },
                },
                Children =
                {
                    offerTypesLayout,
                    scrollView,
                    confirmButton,
                },
            };
            CompressedLayout.SetIsHeadless(grid, true);

            this.Content = grid;
        }

        private ZenbeNex.TelreRio.Controls.AppMaterialContentView CreateSeparator(string countPath)
        {
            var separator = new ZenbeNex.TelreRio.Controls.AppMaterialContentView()
            {
                Style = (Style)this.Resources["SeparatorLine"],
                Content = new BoxView()
                {
                    BackgroundColor = Color.White,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TranslationY = -1,
                },
            };
            // The separator shows only when the count is at least 1; for example, Partners.Count
            // of 0 hides it, and an unresolved path falls back to hidden.
            separator.SetBinding(VisualElement.IsVisibleProperty, new Binding()
            {
                Path = countPath,
                Converter = (IValueConverter)Application.Current.Resources["GreaterThanOrEqual"],
                ConverterParameter = ((IMarkupExtension)new ZenbeNex.TelreRio.MarkupExtensions.Int32Extension()
                {
                    Value = 1,
                }).ProvideValue(null),
                FallbackValue = "False",
            });
            return separator;
        }

        /// <summary>
        /// Wrapping lets chips flow onto further lines when a row fills.
        /// </summary>
        private FlexLayout CreateFilterItemsLayout(string itemsPath, Thickness padding, string templateKey)
        {
            var layout = new FlexLayout()
            {
                Padding = padding,
                Wrap = FlexWrap.Wrap,
            };
            BindableLayout.SetItemTemplate(layout, (DataTemplate)this.Resources[templateKey]);
            // The path is resolved against the view model, for example
            // SelectedOfferType.Categories.
            layout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding(itemsPath));
            return layout;
        }

        /// <summary>
        /// A partner or category chip (OffersFiltersView.FilterItemTemplate); it toggles its own item.
        /// </summary>
        private object LoadFilterItemTemplate() => new FilterItemTemplate().LoadDataTemplate();

        /// <summary>
        /// A chip of the "other" filters (OffersFiltersView.OtherFilterItemTemplate); it runs the view model's
        /// SelectOtherFilterCommand with its item.
        /// </summary>
        private object LoadOtherFilterItemTemplate() => new OtherFilterItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate();

        /// <summary>
        /// An offer type chip (OffersFiltersView.OfferTypeFilterTemplate); it runs the view model's SelectOfferTypeCommand.
        /// </summary>
        private object LoadOfferTypeTemplate() => new OfferTypeFilterTemplate { parentValues = new object[] { this } }.LoadDataTemplate();
    }
}
