/*
 * Builds in code the visual tree for one offer item: a three-column proportional grid holding a
 * frame, a banner and stacked labels and a logo, wrapped in a styled content view and a padded
 * stack. Every shown value comes from bindings against the item's binding context, so the tree
 * shows no data until a context is set. Styles, fonts and the height ratio are read from the
 * view's Resources, which must already hold those keys or the lookups and casts throw.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class OffersListView : AppContentView
    {
        private object LoadDataTemplate()
        {
            var grid = new ProportionalGrid
            {
                HeightRatio = (double)Resources["OfferItemHeightRatio"]
            };
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            // Star widths 50, 28 and 22 add to 100, so the columns take 50%, 28% and 22% of the
            // grid width; a 300-unit-wide grid gives 150, 84 and 66.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Star) });

            var newOfferFrame = new Frame
            {
                Style = (Style)Resources["NewOfferFrameStyle"]
            };

            grid.Children.Add(newOfferFrame);
            // The frame goes in the rightmost column, which is 22% of the width.
            Grid.SetColumn(newOfferFrame, 2);

            var bannerImage = new FFImageLoading.Forms.CachedImage();
            bannerImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "Brief.Banner.ImageUrl");

            var bannerFrame = new Frame
            {
                Style = ((Style)Resources["BannerFrameStyle"]),
                Content = bannerImage
            };

            // No column is set, so the banner stays in column 0, the left half.
            grid.Children.Add(bannerFrame);

            var publicationTitleLabel = new Label
            {
                FontSize = 10,
                FontAttributes = FontAttributes.Italic,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = new Thickness(10, 10, 10, 5)
            };
            publicationTitleLabel.SetBinding(Label.TextProperty, "PublicationTitle");

            grid.Children.Add(publicationTitleLabel);
            Grid.SetColumn(publicationTitleLabel, 1);
            Grid.SetColumnSpan(publicationTitleLabel, 2);

            var partnerLogoImage = new FFImageLoading.Forms.CachedImage()
            {
                Margin = new Thickness(10, 30, 10, 5),
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 20
            };
            // The logo and the partner name share this visibility binding, so both show or hide
            // together.
            partnerLogoImage.SetBinding(FFImageLoading.Forms.CachedImage.IsVisibleProperty, "Brief.PartnerLogoEnabled");
            partnerLogoImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "PartnerLogoUrl");
            grid.Children.Add(partnerLogoImage);
            Grid.SetColumn(partnerLogoImage, 1);
            Grid.SetColumnSpan(partnerLogoImage, 2);

            var partnerLabel = new Label
            {
                Margin = new Thickness(35, 30, 10, 5),
                CharacterSpacing = -0.5,
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)Resources["AppSemiBoldFont"],
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            partnerLabel.SetBinding(Label.IsVisibleProperty, "Brief.PartnerLogoEnabled");
            partnerLabel.SetBinding(Label.TextProperty, "PartnerName");
            grid.Children.Add(partnerLabel);
            Grid.SetColumn(partnerLabel, 1);
            Grid.SetColumnSpan(partnerLabel, 2);

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)Resources["AppBoldFont"],
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(10, 0, 10, 5),
                MaxLines = 3,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Brief.Title");
            grid.Children.Add(titleLabel);
            Grid.SetColumn(titleLabel, 1);
            Grid.SetColumnSpan(titleLabel, 2);

            var offerItemView = new AppMaterialContentView { Style = ((Style)Resources["OfferItemStyle"]), Content = grid };

            var itemLayout = new StackLayout
            {
                Padding = new Thickness(15, 2.5)
            };
            // Marks the stack as headless, so Xamarin.Forms can skip a native renderer for a
            // layout that only adds padding.
            CompressedLayout.SetIsHeadless(itemLayout, true);
            itemLayout.Children.Add(offerItemView);

            return itemLayout;
        }
    }
}
