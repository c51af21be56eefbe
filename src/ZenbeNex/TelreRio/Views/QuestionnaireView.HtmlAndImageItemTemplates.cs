/*
 * Builds two questionnaire item templates. One shows an item's Name as HTML text and sends link
 * taps to HtmlLabel_Navigating. The other loads Name as an image inside a rounded, transparent
 * content view sized by HeightRatio. Each factory creates fresh controls for each item.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using FFImageLoading.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private DataTemplate CreateHtmlItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new HtmlLabel
                {
                    Margin = Device.RuntimePlatform == Device.Android
                        ? new Thickness(0, 10, 0, 10)
                        : Device.RuntimePlatform == Device.iOS
                            ? new Thickness(0, 5, 0, -15)
                            : default(Thickness),
                    FontSize = (double)FindStaticResource("SmallerTextSize")
                };
                label.Navigating += HtmlLabel_Navigating;
                // A one-time binding reads Name only when the binding context is set, so later
                // changes to it are not shown.
                label.SetBinding(Label.TextProperty, nameof(QuestionnaireItemViewModel.Name), BindingMode.OneTime);
                return label;
            });
        }

        private DataTemplate CreateImageItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var background = new XamarinBackgroundKit.Controls.Background();
                background.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
                background.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, Color.Transparent);

                var contentView = new AppMaterialContentView();
                contentView.SetValue(XamarinBackgroundKit.Controls.MaterialContentView.BackgroundProperty, background);
                contentView.SetBinding(AppMaterialContentView.HeightRatioProperty, nameof(QuestionnaireItemViewModel.HeightRatio), BindingMode.OneTime);

                var image = new CachedImage { Aspect = Aspect.AspectFit };
                // In this template, the Name property supplies the image source rather than text.
                image.SetBinding(CachedImage.SourceProperty, nameof(QuestionnaireItemViewModel.Name), BindingMode.OneTime);

                var grid = new Grid();
                grid.Children.Add(image);
                contentView.Content = grid;
                return contentView;
            });
        }
    }
}
