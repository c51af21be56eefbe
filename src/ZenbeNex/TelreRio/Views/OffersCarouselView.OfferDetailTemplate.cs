/*
 * Builds the detail card for one offer in code and returns it as the root of a data template. The
 * root is an AbsoluteLayout that holds a full-size ScrollView with the card, and a centred
 * ActivityIndicator layered over it. Bindings are set only as paths: "Detail.*" paths read the
 * offer's detail object, and bare paths such as Code, PartnerName, PublicationTitle and
 * IsLoadingDetail read the item itself. Sizes, fonts, styles and converters are read once from the
 * application resources through StaticResource. Colours and the favourite button's style are
 * dynamic resources, so they follow later resource changes. The card is tied to its surroundings
 * in two places: the description's Navigating handler and the barcode tap, which reaches the
 * enclosing OffersCarouselView.
 */
using FFImageLoading.Forms;
using ZenbeNex.TelreRio.Behaviors;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    // The offer detail card, moved here from OffersCarouselView.TermsLinkNavigation (left out of the build), the
    // fuller of its two copies (OffersCarouselView.OfferDetailTemplateNoPricing lacks the pricing and the sticker; its
    // publication date is built here).
    public partial class OffersCarouselView : ContentView
    {
        private sealed partial class OfferDetailTemplate
        {
            /// <summary>
            /// Every call builds a new, independent tree, so items never share controls or
            /// bindings. The result is typed object but is always the root AbsoluteLayout built
            /// below.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var rootLayout = new AbsoluteLayout();
                // A headless layout is flattened out of the native view tree where the platform
                // supports it, so this layout must not be given a background, gestures or other
                // visual properties.
                CompressedLayout.SetIsHeadless(rootLayout, true);

                var scrollView = new ScrollView();
                // With the All flag, the bounds (0, 0, 1, 1) are proportions of the root, so the
                // scroll view fills it at any size. The loading indicator is added later and
                // therefore draws on top.
                AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0d, 0d, 1d, 1d));
                AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

                var itemView = new AppMaterialContentView
                {
                    Style = (Style)StaticResource("OfferItemStyle")
                };

                var contentLayout = new StackLayout
                {
                    Margin = new Thickness(1d, 0d),
                    Padding = new Thickness(10d),
                    Spacing = 10d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // This is a dynamic resource, unlike the StaticResource lookups, so a theme change
                // repaints cards that are already built.
                contentLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "StandardBackgroundColor");

                // Title and subtitle
                var headerLayout = new StackLayout
                {
                    Spacing = 0d
                };
                CompressedLayout.SetIsHeadless(headerLayout, true);

                var titleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = (double)StaticResource("TitleTextSize")
                };
                titleLabel.SetBinding(Label.TextProperty, "Detail.Title");
                titleLabel.Behaviors.Add(new FadeInBehavior());
                headerLayout.Children.Add(titleLabel);

                var subtitleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = (double)StaticResource("NormalTextSize")
                };
                // Visibility follows the same path as the text, through the StringIsNotNullOrEmpty
                // converter resource. The header stack has zero spacing, so a hidden subtitle
                // leaves no gap.
                subtitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Detail.Subtitle", converter: (IValueConverter)StaticResource("StringIsNotNullOrEmpty")));
                subtitleLabel.SetBinding(Label.TextProperty, "Detail.Subtitle");
                subtitleLabel.Behaviors.Add(new FadeInBehavior());
                headerLayout.Children.Add(subtitleLabel);

                contentLayout.Children.Add(headerLayout);

                // The horizontal margin of -10 cancels contentLayout's padding of 10, so the line
                // runs the full inner width of the card instead of stopping at the padding.
                var topSeparator = new BoxView
                {
                    Margin = new Thickness(-10d, 0d),
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Fill
                };
                topSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
                contentLayout.Children.Add(topSeparator);

                // Banner, pricing and sticker
                var bannerGrid = new ProportionalGrid
                {
                    ColumnSpacing = 10d,
                    RowSpacing = 0d
                };
                bannerGrid.HeightRatio = (double)StaticResource("BannerGridHeightRatio");
                // The star widths 50/35/15 split the width left after the two 10-unit column
                // spacings; for example, 300 wide leaves 280, giving 140, 98 and 42.
                bannerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d, GridUnitType.Star) });
                bannerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35d, GridUnitType.Star) });
                bannerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15d, GridUnitType.Star) });
                // The rows split the grid's height 65/35 with no spacing between them. Column 0
                // uses both rows through partnerGrid, and the sticker sits in row 1 under the
                // pricing.
                bannerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(65d, GridUnitType.Star) });
                bannerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35d, GridUnitType.Star) });

                var partnerGrid = new Grid();
                // Spans both rows of column 0. Its own first row has a fixed height of 20 for the
                // logo, name and date, and its star row takes the rest for the banner.
                Grid.SetRowSpan(partnerGrid, 2);
                CompressedLayout.SetIsHeadless(partnerGrid, true);
                partnerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20d) });
                partnerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var partnerLogo = new CachedImage
                {
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 20d
                };
                partnerLogo.SetBinding(VisualElement.IsVisibleProperty, "Detail.PartnerLogoEnabled");
                // The logo source and the partner name use bare paths on the item, while their
                // visibility comes from Detail.PartnerLogoEnabled, so both hide together.
                partnerLogo.SetBinding(CachedImage.SourceProperty, "PartnerLogoUrl");
                partnerGrid.Children.Add(partnerLogo);

                var partnerNameLabel = new Label
                {
                    Margin = new Thickness(25d, 0d, 0d, 0d),
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = 10d,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End
                };
                partnerNameLabel.SetBinding(VisualElement.IsVisibleProperty, "Detail.PartnerLogoEnabled");
                partnerNameLabel.SetBinding(Label.TextProperty, "PartnerName");
                partnerGrid.Children.Add(partnerNameLabel);

                // The publication date (OffersCarouselView.OfferDetailTemplateNoPricing's), at the other end of the logo's row.
                var publicationLabel = new Label
                {
                    FontFamily = (string)StaticResource("AppRegularFont"),
                    FontSize = (double)StaticResource("SmallerTextSize"),
                    HorizontalOptions = LayoutOptions.End
                };
                // No row is set, so the label sits in row 0 with the logo and name and is
                // end-aligned to the row's far side. It is not bound to PartnerLogoEnabled and
                // stays visible when the logo is hidden.
                publicationLabel.SetBinding(Label.TextProperty, "PublicationTitle");
                publicationLabel.Behaviors.Add(new FadeInBehavior());
                partnerGrid.Children.Add(publicationLabel);

                var bannerFrame = new Frame
                {
                    Style = (Style)StaticResource("BannerFrameStyle")
                };
                // Row 1 is the star row of partnerGrid, so the banner fills whatever height the
                // 65/35 split leaves below the 20-unit header row.
                Grid.SetRow(bannerFrame, 1);
                var bannerImage = new CachedImage();
                bannerImage.SetBinding(CachedImage.SourceProperty, "Detail.Banner.ImageUrl");
                bannerFrame.Content = bannerImage;
                partnerGrid.Children.Add(bannerFrame);

                bannerGrid.Children.Add(partnerGrid);

                var pricingLayout = new StackLayout
                {
                    Spacing = 0d
                };
                // Columns 1 and 2 together take 50 of the 100 star units. No row is set, so the
                // pricing stays in the top (65) row and leaves row 1 of column 1 to the sticker.
                Grid.SetColumn(pricingLayout, 1);
                Grid.SetColumnSpan(pricingLayout, 2);
                CompressedLayout.SetIsHeadless(pricingLayout, true);

                var expirationLabel = new Label
                {
                    Margin = new Thickness(0d, 0d, 0d, 10d),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = (double)StaticResource("SmallTextSize")
                };
                // The 10-unit bottom margin separates the expiration text from the prices, since
                // the stack's own spacing is 0.
                expirationLabel.SetBinding(Label.TextProperty, "ExpirationTitle");
                pricingLayout.Children.Add(expirationLabel);

                var oldPriceLabel = new Label
                {
                    TextDecorations = TextDecorations.Strikethrough
                };
                // The old price is shown only by way of the converted OldValue, so an offer
                // without an old price shows just the new one. The currency span carries no
                // strikethrough of its own and uses the smaller size.
                oldPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Detail.Pricing.OldValue", converter: (IValueConverter)StaticResource("StringIsNotNullOrEmpty")));
                var oldPriceText = new FormattedString();
                var oldValueSpan = new Span
                {
                    TextDecorations = TextDecorations.Strikethrough
                };
                oldValueSpan.SetBinding(Span.TextProperty, "Detail.Pricing.OldValue");
                oldPriceText.Spans.Add(oldValueSpan);
                var oldCurrencySpan = new Span
                {
                    FontSize = (double)StaticResource("SmallerTextSize")
                };
                oldCurrencySpan.SetBinding(Span.TextProperty, "Detail.Pricing.Currency");
                oldPriceText.Spans.Add(oldCurrencySpan);
                oldPriceLabel.FormattedText = oldPriceText;
                oldPriceLabel.Behaviors.Add(new FadeInBehavior());
                pricingLayout.Children.Add(oldPriceLabel);

                var newPriceLabel = new Label();
                // Visibility depends only on NewValue. Currency is bound separately, so a currency
                // with no value still hides the whole label.
                newPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Detail.Pricing.NewValue", converter: (IValueConverter)StaticResource("StringIsNotNullOrEmpty")));
                var newPriceText = new FormattedString();
                var newValueSpan = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = (double)StaticResource("LargeTextSize")
                };
                newValueSpan.SetBinding(Span.TextProperty, "Detail.Pricing.NewValue");
                newPriceText.Spans.Add(newValueSpan);
                var newCurrencySpan = new Span
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = (double)StaticResource("LargerTextSize")
                };
                newCurrencySpan.SetBinding(Span.TextProperty, "Detail.Pricing.Currency");
                newPriceText.Spans.Add(newCurrencySpan);
                newPriceLabel.FormattedText = newPriceText;
                newPriceLabel.Behaviors.Add(new FadeInBehavior());
                pricingLayout.Children.Add(newPriceLabel);

                bannerGrid.Children.Add(pricingLayout);

                var stickerView = new AppMaterialContentView();
                // The sticker background, its title and its content are all placed in row 1,
                // column 1. Grid children draw in the order they are added, so the title and
                // content must be added after this view to appear above its coloured header.
                Grid.SetRow(stickerView, 1);
                Grid.SetColumn(stickerView, 1);
                var stickerBackground = new XamarinBackgroundKit.Controls.Background();
                // The 10-unit corner radius rounds the sticker background. Its colour comes from
                // the binding on the next lines rather than from a style.
                stickerBackground.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10d));
                stickerView.SetValue(XamarinBackgroundKit.Controls.MaterialContentView.BackgroundProperty, stickerBackground);
                stickerView.SetBinding(AppMaterialContentView.XBKBackgroundColorProperty, "Detail.Sticker.BackgroundEndColor");
                // The 25-unit strip at the top of the sticker matches the title label's 25-unit
                // height and the content's 25-unit top margin. Changing one of the three breaks
                // the alignment.
                var stickerHeader = new BoxView
                {
                    HeightRequest = 25d,
                    VerticalOptions = LayoutOptions.Start
                };
                stickerHeader.SetBinding(VisualElement.BackgroundColorProperty, "Detail.Sticker.HeaderColor");
                stickerView.Content = stickerHeader;
                bannerGrid.Children.Add(stickerView);

                var stickerTitleLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = 10d,
                    HeightRequest = 25d,
                    HorizontalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(stickerTitleLabel, 1);
                Grid.SetColumn(stickerTitleLabel, 1);
                stickerTitleLabel.SetBinding(Label.TextProperty, "Detail.Sticker.Title");
                // The title is added after stickerView, so it draws over the coloured header
                // strip, centred in white.
                bannerGrid.Children.Add(stickerTitleLabel);

                // The top margin of 25 starts the value below the header strip, and centring puts
                // it in the middle of the remaining space.
                var stickerContentLayout = new StackLayout
                {
                    Margin = new Thickness(0d, 25d, 0d, 0d),
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(stickerContentLayout, 1);
                Grid.SetColumn(stickerContentLayout, 1);

                var stickerContentLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = 16d,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.White
                };
                stickerContentLabel.SetBinding(Label.TextProperty, "Detail.Sticker.Content");
                stickerContentLayout.Children.Add(stickerContentLabel);

                var stickerCurrencyLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontFamily = (string)StaticResource("AppBoldFont"),
                    FontSize = 12d,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.White
                };
                stickerCurrencyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Detail.Sticker.Currency", converter: (IValueConverter)StaticResource("StringIsNotNullOrEmpty")));
                // The " {0}" format puts a space before the currency because the horizontal stack
                // has zero spacing. Without it, the amount and the currency would touch.
                stickerCurrencyLabel.SetBinding(Label.TextProperty, new Binding("Detail.Sticker.Currency", stringFormat: " {0}"));
                stickerContentLayout.Children.Add(stickerCurrencyLabel);

                bannerGrid.Children.Add(stickerContentLayout);

                contentLayout.Children.Add(bannerGrid);

                // The coupon's barcode, shown when the offer enables it; a tap opens it full
                // screen through the collection's BarcodeDetailCommand.
                var barcodeView = new AppMaterialContentView();
                barcodeView.SetBinding(VisualElement.IsVisibleProperty, "Detail.BarcodeEnabled");
                // The item's binding context is the offer, so the command is looked up on the
                // nearest OffersCarouselView ancestor's BindingContext instead. If the card is not
                // placed under such a view, the path has no source and no command is set.
                barcodeView.SetBinding(XamarinBackgroundKit.Controls.MaterialContentView.ClickedCommandProperty, new Binding("BindingContext.OffersCollection.BarcodeDetailCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(OffersCarouselView))));
                // The path "." passes the whole item, not just its code, as the command parameter.
                barcodeView.SetBinding(XamarinBackgroundKit.Controls.MaterialContentView.ClickedCommandParameterProperty, ".");
                var barcodeImage = new BarcodeCachedImage();
                barcodeImage.SetBinding(BarcodeCachedImage.BarcodeFormatProperty, "Detail.BarcodeFormat");
                // The image and the label below it both take the same bare Code. The label is
                // shown only when Detail.ShowBarcodeLabel is true, while the whole block hides
                // with Detail.BarcodeEnabled.
                barcodeImage.SetBinding(BarcodeCachedImage.CodeProperty, "Code");
                var codeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center
                };
                codeLabel.SetBinding(VisualElement.IsVisibleProperty, "Detail.ShowBarcodeLabel");
                codeLabel.SetBinding(Label.TextProperty, "Code");
                barcodeView.Content = new StackLayout
                {
                    Children = { barcodeImage, codeLabel }
                };
                contentLayout.Children.Add(barcodeView);

                // Adds the offer to or removes it from the saved coupons (ToggleFavoriteButtonStyle).
                var favoriteButton = new Button
                {
                    HorizontalOptions = LayoutOptions.End
                };
                // No text, command or binding is set here, so the button's look and behaviour come
                // entirely from the ToggleFavoriteButtonStyle dynamic resource.
                favoriteButton.SetDynamicResource(VisualElement.StyleProperty, "ToggleFavoriteButtonStyle");
                contentLayout.Children.Add(favoriteButton);

                var bottomSeparator = new BoxView
                {
                    Margin = new Thickness(-10d, 0d),
                    HeightRequest = 1d,
                    HorizontalOptions = LayoutOptions.Fill
                };
                bottomSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
                contentLayout.Children.Add(bottomSeparator);

                // Offer description
                var contentLabel = new HtmlLabel
                {
                    FontSize = (double)StaticResource("NormalTextSize")
                };
                // Link taps in the HTML description raise Navigating, which this class handles in
                // HtmlLabel_Navigating. A handler is attached for every card built.
                contentLabel.Navigating += HtmlLabel_Navigating;
                contentLabel.SetBinding(Label.TextProperty, "Detail.Content");
                contentLabel.Behaviors.Add(new FadeInBehavior());
                contentLayout.Children.Add(contentLabel);

                // The nesting is content stack in the material view, in the scroll view, in the
                // root. The scroll view must be added to the root before the indicator so that the
                // indicator stays on top.
                itemView.Content = contentLayout;
                scrollView.Content = itemView;
                rootLayout.Children.Add(scrollView);

                var loadingIndicator = new ActivityIndicator();
                // Width and height of -1 mean auto size. PositionProportional makes only x and y
                // proportional, so 0.5 centres the indicator; for example, a 40-wide indicator in
                // a 400-wide root sits at x = (400 - 40) × 0.5 = 180.
                AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, -1d, -1d));
                AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
                // IsRunning and IsVisible follow the same item flag one way, so the indicator
                // covers the card only while IsLoadingDetail is true.
                loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoadingDetail", BindingMode.OneWay));
                loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoadingDetail", BindingMode.OneWay));
                rootLayout.Children.Add(loadingIndicator);

                return rootLayout;
            }

            /// <summary>
            /// Reads only the application-level dictionary, so Application.Current must exist
            /// before the template is built. A missing key throws from the indexer, and a value of
            /// the wrong type throws at the caller's cast. Values are read once per card, so
            /// changing a resource later does not affect cards that are already built.
            /// </summary>
            private static object StaticResource(string key)
            {
                return Application.Current.Resources[key];
            }
        }
    }
}
