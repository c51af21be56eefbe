/*
 * Builds, in code, the DataTemplate that renders one offer card in a list, and the card has no
 * favorite control. Each time the template creates content, a new view tree is made and bound by
 * path to the item's binding context (Brief.*, ExpirationTitle, PartnerLogoUrl). Each view gets
 * its Grid row and column as attached values and is then added to a proportional grid with three
 * columns and two rows. Styles, fonts and the height ratio come from
 * Application.Current.Resources, so a missing key or a value of another type makes item creation
 * throw.
 */
using System.Diagnostics.CodeAnalysis;
using FFImageLoading.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class OffersListView : AppContentView
    {
        /// <summary>
        /// The factory runs on every content creation, so no view or binding is shared between
        /// cards, and every path resolves against whatever binding context the list gives the item.
        /// </summary>
        private static DataTemplate LoadDataTemplate() => new DataTemplate(() =>
        {
            var newOfferFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["NewOfferFrameStyle"]
            };
            // No row is set, so the frame sits in row 0 of column 2, the narrowest column at 22 of
            // 100 star units.
            Grid.SetColumn(newOfferFrame, 2);

            var bannerImage = new CachedImage();
            bannerImage.SetBinding(CachedImage.SourceProperty, "Brief.Banner.ImageUrl");

            var partnerLogoImage = new CachedImage
            {
                Margin = new Thickness(5, 0, 0, 5),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 20
            };
            // Visibility comes from a flag under Brief, but the source path PartnerLogoUrl is read
            // from the item itself, not from Brief.
            partnerLogoImage.SetBinding(VisualElement.IsVisibleProperty, "Brief.PartnerLogoEnabled");
            partnerLogoImage.SetBinding(CachedImage.SourceProperty, "PartnerLogoUrl");

            // The banner image and the 20x20 logo share one single-cell Grid, so the logo overlays
            // the image, pinned to the bottom-left by its options and margin.
            var bannerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["BannerFrameStyle"],
                Content = new Grid
                {
                    Children =
                    {
                        bannerImage,
                        partnerLogoImage
                    }
                }
            };
            // With no column set the banner stays in column 0, and spanning both rows gives it the
            // left half of the card at full height.
            Grid.SetRowSpan(bannerFrame, 2);

            // These converters parse the same invariant strings XAML would, so "10" becomes a font
            // size of 10 and "Italic" becomes FontAttributes.Italic.
            var expirationLabel = new Label
            {
                Margin = new Thickness(10, 10, 10, 5),
                FontAttributes =
                    (FontAttributes)new FontAttributesConverter()
                        .ConvertFromInvariantString("Italic"),
                FontSize = (double)new FontSizeConverter()
                    .ConvertFromInvariantString("10"),
                LineBreakMode = LineBreakMode.NoWrap
            };
            Grid.SetColumn(expirationLabel, 1);
            // Columns 1 and 2 together span 28 + 22 = 50 star units in row 0, which is the same
            // area as the title label below.
            Grid.SetColumnSpan(expirationLabel, 2);
            expirationLabel.SetBinding(Label.TextProperty, "ExpirationTitle");

            // Both labels occupy the same cells. The top margin of 25, against 10 for the
            // expiration label, puts the title under the expiration line rather than on it.
            var titleLabel = new Label
            {
                Margin = new Thickness(10, 25, 10, 5),
                FontAttributes =
                    (FontAttributes)new FontAttributesConverter()
                        .ConvertFromInvariantString("Bold"),
                FontFamily = (string)Application.Current.Resources["AppBoldFont"],
                FontSize = (double)new FontSizeConverter()
                    .ConvertFromInvariantString("12"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 3
            };
            Grid.SetColumn(titleLabel, 1);
            Grid.SetColumnSpan(titleLabel, 2);
            titleLabel.SetBinding(Label.TextProperty, "Brief.Title");

            var stickerHeader = new BoxView
            {
                VerticalOptions = LayoutOptions.Fill
            };
            // The header box has no row set, so it fills the 25-unit row 0 of the sticker grid and
            // acts as the background of the title label placed over it.
            stickerHeader.SetBinding(VisualElement.BackgroundColorProperty, "Brief.Sticker.HeaderColor");

            var stickerTitleLabel = new Label
            {
                FontAttributes =
                    (FontAttributes)new FontAttributesConverter()
                        .ConvertFromInvariantString("Bold"),
                FontFamily =
                    (string)Application.Current.Resources[
                        "AppBoldFont"],
                FontSize = (double)new FontSizeConverter()
                    .ConvertFromInvariantString("10"),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = (TextAlignment)
                    new TextAlignmentConverter()
                        .ConvertFromInvariantString("Center"),
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = (TextAlignment)
                    new TextAlignmentConverter()
                        .ConvertFromInvariantString("Center")
            };
            stickerTitleLabel.SetBinding(Label.TextProperty, "Brief.Sticker.Title");

            var stickerContentLabel = new Label
            {
                FontAttributes =
                    (FontAttributes)new FontAttributesConverter()
                        .ConvertFromInvariantString("Bold"),
                FontFamily =
                    (string)Application.Current.Resources[
                        "AppBoldFont"],
                FontSize = (double)new FontSizeConverter()
                    .ConvertFromInvariantString("16"),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = (TextAlignment)
                    new TextAlignmentConverter()
                        .ConvertFromInvariantString("Center"),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = (TextAlignment)
                    new TextAlignmentConverter()
                        .ConvertFromInvariantString("Center")
            };
            Grid.SetRow(stickerContentLabel, 1);
            // The two literals join into the single path "Brief.Sticker.ContentWithCurrency".
            stickerContentLabel.SetBinding(Label.TextProperty, "Brief.Sticker." +
                "ContentWithCurrency");

            // InputTransparent lets taps pass through the sticker to the card beneath it, so
            // touching the sticker still counts as touching the item.
            var sticker = new AppMaterialContentView
            {
                Margin = new Thickness(10, 0, 0, 10),
                InputTransparent = true,
                Content = new Grid
                {
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(25) },
                        new RowDefinition
                            { Height = new GridLength(1, GridUnitType.Star) }
                    },
                    Children =
                    {
                        stickerHeader,
                        stickerTitleLabel,
                        stickerContentLabel
                    }
                }
            };
            Grid.SetRow(sticker, 1);
            // The sticker takes only row 1 of column 1 and does not span column 2, unlike the
            // labels above it.
            Grid.SetColumn(sticker, 1);
            sticker.SetBinding(AppMaterialContentView.XBKBackgroundColorProperty,
                "Brief.Sticker.BackgroundEndColor");
            // The corner radius is set once from the parsed "10" and is not bound. Only the
            // background color follows the item.
            sticker.SetValue(AppMaterialContentView.XBKCornerRadiusProperty,
                new CornerRadiusTypeConverter().ConvertFromInvariantString("10"));

            // A two-value Thickness means 15 on the left and right and 2.5 on the top and bottom,
            // which spaces neighbouring cards.
            var itemLayout = new StackLayout
            {
                Padding = new Thickness(15, 2.5),
                Children =
                {
                    new AppMaterialContentView
                    {
                        // The Star widths 50/28/22 and heights 55/45 each sum to 100, so they read
                        // as percentages of a card whose height ProportionalGrid derives from
                        // HeightRatio.
                        Style = (Style)Application.Current.Resources["OfferItemStyle"],
                        Content = new ProportionalGrid
                        {
                            HeightRatio = (double)Application.Current.Resources["OfferItemHeightRatio"],
                            ColumnSpacing = 0,
                            RowSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(28, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(22, GridUnitType.Star) }
                            },
                            RowDefinitions =
                            {
                                new RowDefinition { Height = new GridLength(55, GridUnitType.Star) },
                                new RowDefinition { Height = new GridLength(45, GridUnitType.Star) }
                            },
                            Children =
                            {
                                newOfferFrame,
                                bannerFrame,
                                expirationLabel,
                                titleLabel,
                                sticker
                            }
                        }
                    }
                }
            };
            // A headless layout has no native view of its own, and its children are positioned
            // directly in the parent, which cuts one native view per card.
            CompressedLayout.SetIsHeadless(itemLayout, true);
            return itemLayout;
        });
    }
}
