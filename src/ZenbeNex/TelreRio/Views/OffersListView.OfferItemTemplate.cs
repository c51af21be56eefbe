/*
 * Builds in code the visual tree for one offer card and returns its root. A padded root grid holds
 * a styled card. Inside the card, a proportional grid places a banner with a partner logo and name
 * on the left, across both rows. Expiry, publication and title text sit in the top right. A "new
 * offer" frame fills the third column, and a coloured sticker sits in the lower middle cell. A
 * favourite button is laid over the card's bottom-right corner. All content comes from bindings
 * against the item's binding context and from dynamic resource keys, so later data or resource
 * changes update existing cards.
 */
namespace ZenbeNex.TelreRio.Views
{
    using FFImageLoading.Forms;
    using ZenbeNex.TelreRio.Controls;
    using ZenbeNex.TelreRio.ViewModels;
    using Xamarin.Forms;

    public sealed partial class OffersListView : AppContentView
    {
        private sealed class OfferItemTemplate
        {
            /// <summary>
            /// Returns object, which matches the Func&lt;object&gt; a Xamarin.Forms DataTemplate
            /// accepts. Each call creates a fresh tree, so no view instance is shared between list
            /// cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid { Padding = new Thickness(15d, 2.5) };
                // A headless layout gets no native view of its own. It still measures and arranges
                // its children with this padding, but it must not rely on its own background or
                // gestures.
                CompressedLayout.SetIsHeadless(root, true);

                var item = new AppMaterialContentView();
                item.SetDynamicResource(VisualElement.StyleProperty, "OfferItemStyle");

                // Spacing is zeroed so the star proportions below map straight onto the card's
                // width and height.
                var itemGrid = new ProportionalGrid
                {
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                // The ratio is a dynamic resource, so replacing that resource reshapes cards that
                // already exist.
                itemGrid.SetDynamicResource(ProportionalGrid.HeightRatioProperty, "OfferItemHeightRatio");
                // The star widths 50, 28 and 22 sum to 100, so they act as percentages: on a
                // 300-wide card the columns are 150, 84 and 66 wide.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Star) });
                // Rows split the height 55/45, so the top row holds the text and the bottom row
                // holds the sticker.
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Star) });
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Star) });

                var newOfferFrame = new Frame();
                // The frame has no row set, so it sits in row 0 of the narrow third column. Its
                // whole look comes from the style.
                Grid.SetColumn(newOfferFrame, 2);
                newOfferFrame.SetDynamicResource(VisualElement.StyleProperty, "NewOfferFrameStyle");
                itemGrid.Children.Add(newOfferFrame);

                var bannerFrame = new Frame();
                // The banner has no column set, so it takes column 0 and spans both rows, filling
                // the left half of the card.
                Grid.SetRowSpan(bannerFrame, 2);
                bannerFrame.SetDynamicResource(VisualElement.StyleProperty, "BannerFrameStyle");

                var bannerGrid = new Grid();

                var bannerImage = new CachedImage();
                // Only the first path segment comes from nameof. The rest of this path, and the
                // literal "Brief." paths elsewhere, will not follow a rename.
                bannerImage.SetBinding(CachedImage.SourceProperty, nameof(OfferViewModel.Brief) + ".Banner.ImageUrl");
                bannerGrid.Children.Add(bannerImage);

                // The logo shares the banner grid's single cell, so it is drawn over the image, 5
                // in from its bottom-left corner.
                var partnerLogo = new CachedImage
                {
                    Margin = new Thickness(5d, 0d, 0d, 5d),
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Hidden unless Brief.PartnerLogoEnabled is true. The URL itself is read from the
                // item, not from Brief.
                partnerLogo.SetBinding(VisualElement.IsVisibleProperty, "Brief.PartnerLogoEnabled");
                partnerLogo.SetBinding(CachedImage.SourceProperty, "PartnerLogoUrl");
                partnerLogo.VerticalOptions = LayoutOptions.End;
                partnerLogo.WidthRequest = 20d;
                bannerGrid.Children.Add(partnerLogo);

                // The partner's name (OffersListView.OfferItemTemplateNoSticker's) beside the logo, its left margin of 30
                // clearing the logo's 5 + 20.
                var partnerNameLabel = new Label
                {
                    Margin = new Thickness(30d, 0d, 5d, 5d),
                    CharacterSpacing = -0.5,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 12d,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.End
                };
                partnerNameLabel.SetDynamicResource(Label.FontFamilyProperty, "AppSemiBoldFont");
                // Uses the same flag as the logo, so the name and the logo appear or hide
                // together.
                partnerNameLabel.SetBinding(VisualElement.IsVisibleProperty, "Brief.PartnerLogoEnabled");
                partnerNameLabel.SetBinding(Label.TextProperty, "PartnerName");
                bannerGrid.Children.Add(partnerNameLabel);

                bannerFrame.Content = bannerGrid;
                itemGrid.Children.Add(bannerFrame);

                var expirationLabel = new Label
                {
                    Margin = new Thickness(10d, 10d, 10d, 5d),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 10d,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // The label spans columns 1 and 2 of row 0, and it shares that area with the
                // publication and title labels.
                Grid.SetColumn(expirationLabel, 1);
                Grid.SetColumnSpan(expirationLabel, 2);
                expirationLabel.SetBinding(Label.TextProperty, "ExpirationTitle");
                itemGrid.Children.Add(expirationLabel);

                // The publication date (OffersListView.OfferItemTemplateNoSticker's) at the other end of the expiry's line;
                // the right margin of 20 clears the "new offer" frame.
                var publicationLabel = new Label
                {
                    Margin = new Thickness(10d, 10d, 20d, 5d),
                    FontAttributes = FontAttributes.Italic,
                    FontSize = 10d,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                Grid.SetColumn(publicationLabel, 1);
                Grid.SetColumnSpan(publicationLabel, 2);
                publicationLabel.SetBinding(Label.TextProperty, "PublicationTitle");
                itemGrid.Children.Add(publicationLabel);

                // The top margin of 25 pushes the title below the 10-high line used by the dates.
                var titleLabel = new Label
                {
                    Margin = new Thickness(10d, 25d, 10d, 5d),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(titleLabel, 1);
                Grid.SetColumnSpan(titleLabel, 2);
                titleLabel.SetDynamicResource(Label.FontFamilyProperty, "AppBoldFont");
                titleLabel.FontSize = 12d;
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // Stops the title at three lines and truncates the end of the third, keeping it
                // within the top row.
                titleLabel.MaxLines = 3;
                titleLabel.SetBinding(Label.TextProperty, "Brief.Title");
                itemGrid.Children.Add(titleLabel);

                // The sticker takes the lower cell of column 1 only. InputTransparent lets taps on
                // it reach the card beneath.
                var sticker = new AppMaterialContentView
                {
                    Margin = new Thickness(10d, 0d, 0d, 10d),
                    InputTransparent = true
                };
                Grid.SetRow(sticker, 1);
                Grid.SetColumn(sticker, 1);
                sticker.SetBinding(AppMaterialContentView.XBKBackgroundColorProperty, "Brief.Sticker.BackgroundEndColor");
                sticker.SetValue(AppMaterialContentView.XBKCornerRadiusProperty, new CornerRadius(10d));

                var stickerGrid = new Grid { RowSpacing = 0d };
                // The header row is a fixed 25 high, and the value row takes whatever height the
                // sticker has left.
                stickerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
                stickerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var stickerHeader = new BoxView();
                stickerHeader.SetBinding(VisualElement.BackgroundColorProperty, "Brief.Sticker.HeaderColor");
                stickerHeader.VerticalOptions = LayoutOptions.Fill;
                stickerGrid.Children.Add(stickerHeader);

                // The title has no row set, so it shares row 0 with the header box and draws over
                // that colour.
                var stickerTitle = new Label { FontAttributes = FontAttributes.Bold };
                stickerTitle.SetDynamicResource(Label.FontFamilyProperty, "AppBoldFont");
                stickerTitle.FontSize = 10d;
                stickerTitle.HorizontalOptions = LayoutOptions.Fill;
                stickerTitle.HorizontalTextAlignment = TextAlignment.Center;
                stickerTitle.SetBinding(Label.TextProperty, "Brief.Sticker.Title");
                stickerTitle.TextColor = Color.White;
                stickerTitle.VerticalOptions = LayoutOptions.Fill;
                stickerTitle.VerticalTextAlignment = TextAlignment.Center;
                stickerGrid.Children.Add(stickerTitle);

                var stickerContent = new Label { FontAttributes = FontAttributes.Bold };
                Grid.SetRow(stickerContent, 1);
                stickerContent.SetDynamicResource(Label.FontFamilyProperty, "AppBoldFont");
                stickerContent.FontSize = 16d;
                stickerContent.HorizontalOptions = LayoutOptions.Fill;
                stickerContent.HorizontalTextAlignment = TextAlignment.Center;
                stickerContent.LineBreakMode = LineBreakMode.NoWrap;
                stickerContent.SetBinding(Label.TextProperty, "Brief.Sticker.ContentWithCurrency", BindingMode.OneWay);
                stickerContent.TextColor = Color.White;
                stickerContent.VerticalOptions = LayoutOptions.Fill;
                stickerContent.VerticalTextAlignment = TextAlignment.Center;
                stickerGrid.Children.Add(stickerContent);

                sticker.Content = stickerGrid;
                itemGrid.Children.Add(sticker);

                // The card is added to the root first. The favourite panel is added after it in
                // the same single cell, so the panel is drawn on top of the card's bottom-right
                // corner.
                item.Content = itemGrid;
                root.Children.Add(item);

                var favoritePanel = new StackLayout
                {
                    Margin = new Thickness(0d, 0d, 10d, 10d),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };

                // Nothing is bound here, so everything about the button, including any command, is
                // left to the ToggleFavoriteButtonStyle resource.
                var favoriteButton = new Button();
                favoriteButton.SetDynamicResource(VisualElement.StyleProperty, "ToggleFavoriteButtonStyle");
                favoritePanel.Children.Add(favoriteButton);

                root.Children.Add(favoritePanel);
                return root;
            }
        }
    }
}
