/*
 * Builds a clickable balance card whose single- or dual-currency row shows depending on whether
 * SecondaryAmountCurrency is empty.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
  public partial class AccountBalanceHomeView : AppMaterialContentView
  {
    private void InitializeComponent()
    {
      XamarinBackgroundKit.Controls.Background background = new XamarinBackgroundKit.Controls.Background();
      background.SetValue(XamarinBackgroundKit.Controls.Background.IsRippleEnabledProperty, true);
      background.SetValue(XamarinBackgroundKit.Controls.Background.RippleColorProperty, FindResource("PrimaryHighlightColor"));
      background.SetValue(XamarinBackgroundKit.Controls.Background.CornerRadiusProperty, new CornerRadius(10));
      background.SetValue(XamarinBackgroundKit.Controls.Background.ColorProperty, Color.White);
      background.SetValue(XamarinBackgroundKit.Controls.Background.ElevationProperty, 2.0);
      background.SetValue(XamarinBackgroundKit.Controls.Background.ShadowColorProperty, FindResource("StandardShadowColor"));
      this.SetValue(XamarinBackgroundKit.Controls.MaterialContentView.BackgroundProperty, background);
      this.SetBinding(XamarinBackgroundKit.Controls.MaterialContentView.ClickedCommandProperty, "AccountNavigateCommand");

      Grid rootGrid = new Grid();
      if (Device.RuntimePlatform == Device.Android)
        rootGrid.Padding = new Thickness(15.0, 5.0, 5.0, 0.0);
      else if (Device.RuntimePlatform == Device.iOS)
        rootGrid.Padding = new Thickness(15.0, 5.0, 5.0, 5.0);

      Label glyphLabel = new Label();
      glyphLabel.FontSize = 48.0;
      glyphLabel.HorizontalOptions = LayoutOptions.End;
      glyphLabel.Style = (Style) FindResource("GlyphLabel");
      glyphLabel.Text = "\uE95D";
      glyphLabel.SetDynamicResource(Label.TextColorProperty, "StandardBorderColor");
      glyphLabel.TranslationX = 10.0;
      glyphLabel.VerticalOptions = LayoutOptions.Center;
      rootGrid.Children.Add(glyphLabel);

      StackLayout contentStack = new StackLayout();
      CompressedLayout.SetIsHeadless(contentStack, true);

      // Shown when there is no secondary balance.
      Grid singleAmountGrid = new Grid();
      singleAmountGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SecondaryAmountCurrency", converter: (IValueConverter) FindResource("StringIsNullOrEmpty")));

      Label singleBonusLabel = new Label();
      singleBonusLabel.FontSize = (double) FindResource("SmallerTextSize");
      singleBonusLabel.HorizontalOptions = LayoutOptions.Center;
      singleBonusLabel.Text = "BONUS";
      singleBonusLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      singleAmountGrid.Children.Add(singleBonusLabel);

      StackLayout singleAmountStack = new StackLayout();
      singleAmountStack.Margin = new Thickness(0.0, 15.0, 0.0, 0.0);
      CompressedLayout.SetIsHeadless(singleAmountStack, true);
      singleAmountStack.HorizontalOptions = LayoutOptions.Center;
      singleAmountStack.Orientation = StackOrientation.Horizontal;

      Label singleAmountLabel = new Label();
      singleAmountLabel.FontAttributes = FontAttributes.Bold;
      singleAmountLabel.FontFamily = (string) FindResource("AppBoldFont");
      singleAmountLabel.FontSize = 28.0;
      singleAmountLabel.LineBreakMode = LineBreakMode.NoWrap;
      singleAmountLabel.SetBinding(Label.TextProperty, "Amount", stringFormat: "{0:N2}");
      singleAmountLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      singleAmountStack.Children.Add(singleAmountLabel);

      Label singleCurrencyLabel = new Label();
      singleCurrencyLabel.FontAttributes = FontAttributes.Bold;
      singleCurrencyLabel.FontFamily = (string) FindResource("AppBoldFont");
      singleCurrencyLabel.FontSize = 14.0;
      singleCurrencyLabel.LineBreakMode = LineBreakMode.NoWrap;
      singleCurrencyLabel.SetBinding(Label.TextProperty, "AmountCurrency");
      singleCurrencyLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      singleCurrencyLabel.TranslationY = 5.0;
      singleAmountStack.Children.Add(singleCurrencyLabel);

      singleAmountGrid.Children.Add(singleAmountStack);
      contentStack.Children.Add(singleAmountGrid);

      // Shown when there is a secondary balance.
      Grid dualAmountGrid = new Grid();
      dualAmountGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SecondaryAmountCurrency", converter: (IValueConverter) FindResource("StringIsNotNullOrEmpty")));
      dualAmountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      dualAmountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

      Label dualBonusLabel = new Label();
      Grid.SetColumnSpan(dualBonusLabel, 2);
      dualBonusLabel.FontSize = (double) FindResource("SmallerTextSize");
      dualBonusLabel.HorizontalOptions = LayoutOptions.Start;
      dualBonusLabel.Text = "BONUS";
      dualBonusLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      dualAmountGrid.Children.Add(dualBonusLabel);

      StackLayout primaryAmountStack = new StackLayout();
      primaryAmountStack.Margin = new Thickness(0.0, 15.0, 0.0, 0.0);
      CompressedLayout.SetIsHeadless(primaryAmountStack, true);
      primaryAmountStack.HorizontalOptions = LayoutOptions.Fill;
      primaryAmountStack.Orientation = StackOrientation.Horizontal;

      Label primaryAmountLabel = new Label();
      primaryAmountLabel.FontAttributes = FontAttributes.Bold;
      primaryAmountLabel.FontFamily = (string) FindResource("AppBoldFont");
      primaryAmountLabel.FontSize = 28.0;
      primaryAmountLabel.LineBreakMode = LineBreakMode.NoWrap;
      primaryAmountLabel.SetBinding(Label.TextProperty, "Amount", stringFormat: "{0:N2}");
      primaryAmountLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      primaryAmountStack.Children.Add(primaryAmountLabel);

      Label primaryCurrencyLabel = new Label();
      primaryCurrencyLabel.FontAttributes = FontAttributes.Bold;
      primaryCurrencyLabel.FontFamily = (string) FindResource("AppBoldFont");
      primaryCurrencyLabel.FontSize = 14.0;
      primaryCurrencyLabel.LineBreakMode = LineBreakMode.NoWrap;
      primaryCurrencyLabel.SetBinding(Label.TextProperty, "AmountCurrency");
      primaryCurrencyLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      primaryCurrencyLabel.TranslationY = 5.0;
      primaryAmountStack.Children.Add(primaryCurrencyLabel);

      dualAmountGrid.Children.Add(primaryAmountStack);

      StackLayout secondaryAmountStack = new StackLayout();
      Grid.SetColumn(secondaryAmountStack, 1);
      secondaryAmountStack.Margin = new Thickness(0.0, 15.0, 30.0, 0.0);
      CompressedLayout.SetIsHeadless(secondaryAmountStack, true);
      secondaryAmountStack.HorizontalOptions = LayoutOptions.End;
      secondaryAmountStack.Orientation = StackOrientation.Horizontal;

      Label secondaryAmountLabel = new Label();
      secondaryAmountLabel.FontSize = 22.0;
      secondaryAmountLabel.LineBreakMode = LineBreakMode.NoWrap;
      secondaryAmountLabel.SetBinding(Label.TextProperty, "SecondaryAmount", stringFormat: "{0:N2}");
      secondaryAmountLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      secondaryAmountStack.Children.Add(secondaryAmountLabel);

      Label secondaryCurrencyLabel = new Label();
      secondaryCurrencyLabel.FontSize = 12.0;
      secondaryCurrencyLabel.LineBreakMode = LineBreakMode.NoWrap;
      secondaryCurrencyLabel.SetBinding(Label.TextProperty, "SecondaryAmountCurrency");
      secondaryCurrencyLabel.SetDynamicResource(Label.TextColorProperty, "StandardHighContrastColor");
      secondaryCurrencyLabel.TranslationY = 5.0;
      secondaryAmountStack.Children.Add(secondaryCurrencyLabel);

      dualAmountGrid.Children.Add(secondaryAmountStack);
      contentStack.Children.Add(dualAmountGrid);

      BoxView separator = new BoxView();
      Grid.SetColumnSpan(separator, 4);
      separator.Margin = new Thickness(0.0, 0.0, 30.0, 5.0);
      separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
      separator.HeightRequest = 2.0;
      separator.HorizontalOptions = LayoutOptions.Fill;
      separator.SetBinding(VisualElement.IsVisibleProperty, "HasItems");
      separator.VerticalOptions = LayoutOptions.End;
      contentStack.Children.Add(separator);

      StackLayout itemsStack = new StackLayout();
      itemsStack.SetBinding(BindableLayout.ItemsSourceProperty, "Items");
      CompressedLayout.SetIsHeadless(itemsStack, false);
      itemsStack.SetBinding(VisualElement.IsVisibleProperty, "HasItems");
      itemsStack.Spacing = 0.0;
      BindableLayout.SetItemTemplate(itemsStack, new DataTemplate(LoadDataTemplate));
      contentStack.Children.Add(itemsStack);

      rootGrid.Children.Add(contentStack);
      this.Content = rootGrid;
    }

    /// <summary>
    /// Reads application-level resources only; resource dictionaries on elements or pages are not
    /// searched.
    /// </summary>
    private static object FindResource(string key)
    {
      return Application.Current.Resources[key];
    }
  }
}
