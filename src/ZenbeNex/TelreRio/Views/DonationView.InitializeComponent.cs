/*
 * Builds the donation screen in code and binds its controls to the view model.
 */
using System;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DonationView : Controls.AppContentView
    {
        /// <summary>
        /// The whole donation block, including the slider and entry rows, is hidden when CanDonate
        /// is false.
        /// </summary>
        private void InitializeComponent()
        {
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(DonationViewModel.RefreshCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(DonationViewModel.IsRefreshing), BindingMode.TwoWay);

            var layout = new StackLayout();

            var image = new Image { Aspect = Aspect.AspectFill };
            image.SetBinding(Image.SourceProperty, "Item.ImageUrl");
            layout.Children.Add(image);

            var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
            titleLabel.SetBinding(Label.TextProperty, "Item.Title");
            layout.Children.Add(titleLabel);

            var shortDescriptionLabel = new Label();
            shortDescriptionLabel.SetBinding(Label.TextProperty, "Item.ShortDescription");
            layout.Children.Add(shortDescriptionLabel);

            var balanceAmountSpan = new Span();
            balanceAmountSpan.SetBinding(Span.TextProperty, "AccountBalance.Amount");
            var balanceCurrencySpan = new Span();
            balanceCurrencySpan.SetBinding(Span.TextProperty, "Item.AmountCurrency");
            var balanceText = new FormattedString();
            balanceText.Spans.Add(balanceAmountSpan);
            balanceText.Spans.Add(new Span { Text = " " });
            balanceText.Spans.Add(balanceCurrencySpan);
            layout.Children.Add(new Label { FormattedText = balanceText });

            var donationLayout = new StackLayout();
            donationLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DonationViewModel.CanDonate));

            var amountLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            amountLayout.SetBinding(VisualElement.IsEnabledProperty, nameof(DonationViewModel.CanDonate));

            var amountSpan = new Span();
            amountSpan.SetBinding(Span.TextProperty, nameof(DonationViewModel.Amount), BindingMode.TwoWay);
            var amountCurrencySpan = new Span();
            amountCurrencySpan.SetBinding(Span.TextProperty, "Item.AmountCurrency");
            var amountText = new FormattedString();
            amountText.Spans.Add(amountSpan);
            amountText.Spans.Add(new Span { Text = " " });
            amountText.Spans.Add(amountCurrencySpan);
            amountLayout.Children.Add(new Label
            {
                FormattedText = amountText,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            });

            var toggleInputModeButton = new Button { Text = "..." };
            toggleInputModeButton.SetBinding(Button.CommandProperty, nameof(DonationViewModel.ToggleInputModeCommand));
            toggleInputModeButton.SetBinding(VisualElement.IsEnabledProperty, nameof(DonationViewModel.CanDonate));
            amountLayout.Children.Add(toggleInputModeButton);
            donationLayout.Children.Add(amountLayout);

            var sliderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            sliderLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DonationViewModel.ShowSliderInput));

            var decrementButton = new Button { Text = "-" };
            decrementButton.SetBinding(Button.CommandProperty, nameof(DonationViewModel.DecrementAmountCommand));
            decrementButton.SetBinding(VisualElement.IsEnabledProperty, nameof(DonationViewModel.CanDonate));
            sliderLayout.Children.Add(decrementButton);

            var amountSlider = new Slider { HorizontalOptions = LayoutOptions.FillAndExpand };
            amountSlider.SetBinding(Slider.MaximumProperty, nameof(DonationViewModel.SliderMaximum));
            amountSlider.SetBinding(Slider.ValueProperty, nameof(DonationViewModel.Amount), BindingMode.TwoWay);
            sliderLayout.Children.Add(amountSlider);

            var incrementButton = new Button { Text = "+" };
            incrementButton.SetBinding(Button.CommandProperty, nameof(DonationViewModel.IncrementAmountCommand));
            incrementButton.SetBinding(VisualElement.IsEnabledProperty, nameof(DonationViewModel.CanDonate));
            sliderLayout.Children.Add(incrementButton);
            donationLayout.Children.Add(sliderLayout);

            var entryLayout = new StackLayout();
            entryLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(DonationViewModel.ShowEntryInput));

            var amountMessageLabel = new Label { TextColor = Color.Red };
            amountMessageLabel.SetBinding(Label.TextProperty, "AmountText.Message");
            entryLayout.Children.Add(amountMessageLabel);

            var amountEntry = new Entry { Keyboard = Keyboard.Numeric };
            amountEntry.SetBinding(Entry.TextProperty, "AmountText.Value", BindingMode.TwoWay);
            entryLayout.Children.Add(amountEntry);
            donationLayout.Children.Add(entryLayout);

            var donateButton = new Button { Text = "Donate" };
            donateButton.SetBinding(Button.CommandProperty, nameof(DonationViewModel.DonateCommand));
            donateButton.SetBinding(VisualElement.IsEnabledProperty, nameof(DonationViewModel.CanDonate));
            donateButton.SetBinding(VisualElement.IsVisibleProperty, nameof(DonationViewModel.CanDonate));
            donationLayout.Children.Add(donateButton);

            layout.Children.Add(donationLayout);

            var descriptionLabel = new Label();
            descriptionLabel.SetBinding(Label.TextProperty, "Item.Description");
            layout.Children.Add(descriptionLabel);

            refreshView.Content = new ScrollView { Content = layout };
            Content = refreshView;
        }
    }
}
