/*
 * Builds, in code, the scrollable member-card content of InStoreView: a tappable card with a
 * barcode and its formatted code, a separator, then a panel with a logo and three numbered
 * instruction steps. Text and commands come from bindings resolved against the view's
 * BindingContext, while colours use dynamic resources so they follow later resource changes.
 * Fonts, sizes and styles are read once through GetStaticResource, which checks the view's own
 * Resources before the application's. CreateStepIcon and CreateStepLabel put each step's icon in
 * column 0 and its text in column 1 of the same row.
 */
using ZenbeNex.TelreRio.Behaviors;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinBackgroundKit.Controls;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InStoreView : Controls.AppContentView
    {
        /// <summary>
        /// Returns a ScrollView around a two-row grid: row 0 holds the card and separator, row 1
        /// the instruction panel. Every static resource key used here must exist in this view's or
        /// the application's resources when this runs, or the lookup or cast throws.
        /// </summary>
        private View CreateMemberCardView()
        {
            var rootGrid = new Grid { RowSpacing = 0 };
            // The root grid sets no background or other visual properties, so it can be marked
            // headless and flattened where compressed layout is supported.
            CompressedLayout.SetIsHeadless(rootGrid, true);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GetCardRowHeight() });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var cardButton = new AppMaterialContentView();
            // The "." path passes the whole binding context as the command parameter.
            cardButton.SetBinding(MaterialContentView.ClickedCommandProperty, "BarcodeDetailCommand");
            cardButton.SetBinding(MaterialContentView.ClickedCommandParameterProperty, ".");
            // The transparent background lets the white card grid show, while the ripple gives tap
            // feedback in the highlight colour.
            cardButton.SetValue(AppMaterialContentView.XBKBackgroundColorProperty, Color.Transparent);
            cardButton.SetValue(AppMaterialContentView.XBKIsRippleEnabledProperty, true);
            cardButton.SetDynamicResource(AppMaterialContentView.XBKRippleColorProperty, "PrimaryHighlightColor");

            var cardGrid = new Grid
            {
                Padding = new Thickness(20, 10, 20, 0),
                BackgroundColor = Color.White,
                RowSpacing = 0
            };
            // With 10 top padding and no row spacing, the card content is 10 + 100 + 20 = 130
            // tall, which fits inside the 141 or 142 card row.
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });

            var barcode = new BarcodeCachedImage();
            barcode.SetBinding(BarcodeCachedImage.CodeProperty, "CardCode");
            // The barcode has no row set, so it sits in row 0.
            cardGrid.Children.Add(barcode);

            var codeLabel = new Label
            {
                Margin = new Thickness(0, -10, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)GetStaticResource("NormalTextSize"),
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(codeLabel, 1);
            codeLabel.SetBinding(Label.TextProperty, "CardCodeFormatted");
            codeLabel.Behaviors.Add(new FadeInBehavior());
            cardGrid.Children.Add(codeLabel);

            var glyphLabel = new Label
            {
                Margin = new Thickness(0, -5, -15, 0),
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("GlyphLabel"),
                Text = "\uE995",
                VerticalOptions = LayoutOptions.Start
            };
            cardGrid.Children.Add(glyphLabel);

            cardButton.Content = cardGrid;
            rootGrid.Children.Add(cardButton);

            // The separator shares row 0 with the card button and is drawn at its bottom edge. The
            // -10 horizontal margin extends it 10 past each side of the row.
            var separator = new BoxView
            {
                Margin = new Thickness(-10, 0),
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
            rootGrid.Children.Add(separator);

            var infoGrid = new Grid
            {
                Margin = new Thickness(15, 0),
                Padding = new Thickness(25, 15)
            };
            // Row 1 is a star row, so the panel takes the height that row 0 leaves.
            Grid.SetRow(infoGrid, 1);
            infoGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "StandardBackgroundColor");

            var stepsGrid = new Grid
            {
                ColumnSpacing = 15,
                RowSpacing = 10
            };
            CompressedLayout.SetIsHeadless(stepsGrid, true);
            // Row 0 is for the logo, which spans both columns. Rows 1 to 3 size to their step
            // text. Column 0 is 70 wide to match the 70 by 70 step icons.
            stepsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            stepsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stepsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stepsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            stepsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            stepsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var logo = new Image
            {
                Margin = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.Center,
                Source = "logo",
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumnSpan(logo, 2);
            stepsGrid.Children.Add(logo);

            // The same row number goes to the icon and its label so each step lines up across both
            // columns.
            stepsGrid.Children.Add(CreateStepIcon(1, "\uE986"));

            var scanLabel = CreateStepLabel(1);
            scanLabel.Margin = new Thickness(0, 0, 0, 10);
            scanLabel.Text = "Na blagajni skenirajte barkod svoje MelnoVo kartice na ovom zaslonu.";
            stepsGrid.Children.Add(scanLabel);

            stepsGrid.Children.Add(CreateStepIcon(2, "\uE917"));

            var couponsLabel = CreateStepLabel(2);
            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = "U odjeljku " });
            var couponsSpan = new Span
            {
                Text = "kuponi",
                TextDecorations = TextDecorations.Underline
            };
            couponsSpan.SetDynamicResource(Span.TextColorProperty, "PrimaryColor");
            var couponsTap = new TapGestureRecognizer();
            // The command is bound through this view's BindingContext, so it resolves against the
            // same object as the other bindings, whatever context the span receives.
            couponsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CouponsNavigateCommand", source: this));
            couponsSpan.GestureRecognizers.Add(couponsTap);
            formattedText.Spans.Add(couponsSpan);
            formattedText.Spans.Add(new Span { Text = " odaberite oznaku košarice i ovdje će se spremiti kuponi koje želite iskoristiti u trgovini partnera." });
            couponsLabel.FormattedText = formattedText;
            stepsGrid.Children.Add(couponsLabel);

            stepsGrid.Children.Add(CreateStepIcon(3, "\uE985"));

            var redeemLabel = CreateStepLabel(3);
            redeemLabel.Text = "Jednostavnim pomicanjem zaslona iskoristite odabrane kupone.";
            stepsGrid.Children.Add(redeemLabel);

            infoGrid.Children.Add(stepsGrid);
            rootGrid.Children.Add(infoGrid);

            // The ScrollView lets the content grow taller than the screen.
            return new ScrollView { Content = rootGrid };
        }

        /// <summary>
        /// Returns a fixed 141 row height on Android and 142 on iOS. Any other platform gets a star
        /// row that shares space with the star row below it.
        /// </summary>
        private static GridLength GetCardRowHeight()
        {
            if (Device.RuntimePlatform == Device.Android)
                return new GridLength(141);
            if (Device.RuntimePlatform == Device.iOS)
                return new GridLength(142);
            return GridLength.Star;
        }

        /// <summary>
        /// Builds a 70 by 70 box with a 1-wide border and corner radius 10. The box is placed in
        /// column 0 of the given row, since no column is set.
        /// </summary>
        private View CreateStepIcon(int row, string glyph)
        {
            var icon = new AppMaterialContentView
            {
                HeightRequest = 70,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 70
            };
            Grid.SetRow(icon, row);
            icon.SetValue(AppMaterialContentView.XBKBackgroundColorProperty, Color.Transparent);
            icon.SetDynamicResource(AppMaterialContentView.XBKBorderColorProperty, "StandardHighContrastColor");
            icon.SetValue(AppMaterialContentView.XBKBorderWidthProperty, 1d);
            icon.SetValue(AppMaterialContentView.XBKCornerRadiusProperty, new CornerRadius(10));

            // The 10 margin insets the image on each side, leaving 70 - 2 × 10 = 50, which matches
            // the glyph size. The glyph colour is read once, so unlike the dynamic border colour
            // it does not follow later resource changes.
            icon.Content = new Image
            {
                Margin = new Thickness(10),
                Source = new FontImageSource
                {
                    Glyph = glyph,
                    Color = (Color)GetStaticResource("StandardHighContrastColor"),
                    FontFamily = (string)GetStaticResource("AppIconsFont"),
                    Size = 50
                }
            };
            return icon;
        }

        /// <summary>
        /// Places a bold label in column 1 of the given row. The caller sets its text and any extra
        /// margin.
        /// </summary>
        private Label CreateStepLabel(int row)
        {
            var label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)GetStaticResource("AppSemiBoldFont"),
                FontSize = (double)GetStaticResource("SmallerTextSize"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 1);
            label.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
            return label;
        }

        /// <summary>
        /// Tries the view's own Resources first and falls through when that dictionary is null or
        /// lacks the key. The application-level indexer then throws if the key is missing there
        /// too.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
