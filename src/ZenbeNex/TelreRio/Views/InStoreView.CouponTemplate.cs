/*
 * Builds the per-item card for the in-store coupon list in code rather than XAML: a static
 * DataTemplate factory creates fresh views for each item and binds them to paths on that item. The
 * HideWhen helper attaches a DataTrigger that hides a view while a bound path equals a given
 * value. Together they show optional parts of a card, such as the subtitle, prices and partner
 * name, only when their data is present or selected.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FFImageLoading.Forms;
using ZXing.Net.Mobile.Forms;

using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class InStoreView : AppContentView
    {
        // Card layout for a single OfferViewModel
        private static DataTemplate CreateOfferTemplate()
        {
            // The factory runs once for each card the list creates, so no views are shared between
            // items. Every binding path below resolves against that item's binding context.
            return new DataTemplate(() =>
            {
                var barcode = new ZXingBarcodeImageView { HeightRequest = 120 };
                barcode.SetBinding(ZXingBarcodeImageView.BarcodeFormatProperty, "Detail.BarcodeFormat");
                // Code feeds both the barcode image and the caption under it, so the two always
                // show the same value.
                barcode.SetBinding(ZXingBarcodeImageView.BarcodeValueProperty, "Code");

                var codeLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
                // Visibility follows only the ShowBarcodeLabel flag and does not depend on whether
                // Code is set.
                codeLabel.SetBinding(VisualElement.IsVisibleProperty, "Detail.ShowBarcodeLabel");
                codeLabel.SetBinding(Label.TextProperty, "Code");

                var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
                titleLabel.SetBinding(Label.TextProperty, "Detail.Title");

                var subtitleLabel = new Label();
                subtitleLabel.SetBinding(Label.TextProperty, "Detail.Subtitle");
                // The subtitle hides while it is null, so no blank line is left in the card.
                HideWhen(subtitleLabel, "Detail.Subtitle", null);

                var partnerLogo = new CachedImage { HeightRequest = 40 };
                partnerLogo.SetBinding(VisualElement.IsVisibleProperty, "Detail.PartnerLogoEnabled");
                partnerLogo.SetBinding(CachedImage.SourceProperty, "PartnerLogoUrl");

                var partnerNameLabel = new Label();
                // This is the inverse of the logo's binding. When PartnerLogoEnabled is true, the
                // logo shows and the name hides; when it is false, the logo hides and the name
                // keeps its default visibility.
                HideWhen(partnerNameLabel, "Detail.PartnerLogoEnabled", true);
                partnerNameLabel.SetBinding(Label.TextProperty, "PartnerName");

                var banner = new CachedImage { Aspect = Aspect.AspectFill };
                banner.SetBinding(CachedImage.SourceProperty, "Detail.Banner.ImageUrl");

                var expirationLabel = new Label();
                expirationLabel.SetBinding(Label.TextProperty, "ExpirationTitle");

                var oldValueLabel = new Label { TextDecorations = TextDecorations.Strikethrough };
                oldValueLabel.SetBinding(Label.TextProperty, "Detail.Pricing.OldValue");
                HideWhen(oldValueLabel, "Detail.Pricing.OldValue", null);

                var oldCurrencyLabel = new Label();
                oldCurrencyLabel.SetBinding(Label.TextProperty, "Detail.Pricing.Currency");

                var newValueLabel = new Label { FontAttributes = FontAttributes.Bold };
                newValueLabel.SetBinding(Label.TextProperty, "Detail.Pricing.NewValue");
                HideWhen(newValueLabel, "Detail.Pricing.NewValue", null);

                var newCurrencyLabel = new Label();
                newCurrencyLabel.SetBinding(Label.TextProperty, "Detail.Pricing.Currency");

                var stickerHeader = new BoxView { HeightRequest = 4 };
                stickerHeader.SetBinding(BoxView.ColorProperty, "Detail.Sticker.HeaderColor");

                var sticker = new Frame { Padding = 0, HasShadow = false, Content = stickerHeader };
                // With zero padding, the 4-unit header strip spans the full width of the frame,
                // which is filled with BackgroundEndColor.
                sticker.SetBinding(VisualElement.BackgroundColorProperty, "Detail.Sticker.BackgroundEndColor");

                // Removes the coupon from the saved ones (ToggleFavoriteButtonStyle).
                var favoriteButton = new Button { HorizontalOptions = LayoutOptions.End };
                // A dynamic resource is looked up by key at runtime, so replacing that style in
                // resources restyles existing cards.
                favoriteButton.SetDynamicResource(VisualElement.StyleProperty, "ToggleFavoriteButtonStyle");

                return new StackLayout
                {
                    Children =
                    {
                        favoriteButton,
                        barcode,
                        codeLabel,
                        titleLabel,
                        subtitleLabel,
                        partnerLogo,
                        partnerNameLabel,
                        banner,
                        expirationLabel,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children = { oldValueLabel, oldCurrencyLabel, newValueLabel, newCurrencyLabel }
                        },
                        sticker
                    }
                };
            });
        }

        private static void HideWhen(View view, string path, object value)
        {
            // The trigger's target type must match the view it is attached to; GetType lets one
            // helper serve labels and any other view. When the bound value stops matching, the
            // setter is undone and IsVisible returns to its earlier value.
            view.Triggers.Add(new DataTrigger(view.GetType())
            {
                Binding = new Binding(path),
                Value = value,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = false } }
            });
        }
    }
}
