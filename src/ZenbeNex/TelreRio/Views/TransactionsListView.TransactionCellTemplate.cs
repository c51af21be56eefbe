/*
 * Builds, in code, the list cell that shows one transaction. A tappable material container calls
 * the list view's DetailsNavigateCommand with the cell's own item. Inside it, a five-column grid
 * holds the date, partner, reward and trailing glyph labels. Text bindings are OneTime, so they
 * read the item once when the cell gets its context. Colours come from dynamic resources, so they
 * follow theme changes. The SmallTextSize and GlyphLabel resources are read once, directly, and
 * must exist with those types.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using XamarinBackgroundKit.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public sealed partial class TransactionsListView : AppContentView
  {
    private ViewCell CreateTransactionCell()
    {
      var content = new AppMaterialContentView
      {
        Margin = new Thickness(15, 0)
      };
      // The cell's BindingContext is the transaction item, so the command is taken from
      // transactionsListView's BindingContext instead.
      content.SetBinding(MaterialContentView.ClickedCommandProperty,
        new Binding("BindingContext.DetailsNavigateCommand", source: transactionsListView));
      // The "." path passes the bound item itself as the command parameter.
      content.SetBinding(MaterialContentView.ClickedCommandParameterProperty, new Binding("."));
      content.SetDynamicResource(AppMaterialContentView.XBKBackgroundColorProperty, "StandardBackgroundColor");
      content.SetValue(AppMaterialContentView.XBKIsRippleEnabledProperty, true);
      content.SetDynamicResource(AppMaterialContentView.XBKRippleColorProperty, "PrimaryHighlightColor");

      // On iOS, a tap gesture bound to the same command and parameter is added on top of the click
      // binding.
      if (Device.RuntimePlatform == Device.iOS)
      {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty,
          new Binding("BindingContext.DetailsNavigateCommand", source: transactionsListView));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        content.GestureRecognizers.Add(tap);
      }

      var grid = new Grid
      {
        Padding = new Thickness(5, 0),
        ColumnSpacing = 5
      };
      // Headless layout drops the grid's native view, so the grid can hold no background or
      // gestures of its own.
      CompressedLayout.SetIsHeadless(grid, true);
      // The weights sum to 100, so each is a percentage of the width left after 10 of padding and
      // four 5-wide gaps. At width 320 that leaves 290, and the 33 column gets about 95.7. No
      // child is placed in column 0.
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

      // The unboxing cast throws if the resource is not stored as a double.
      var smallTextSize = (double)Application.Current.Resources["SmallTextSize"];

      var createdLabel = new Label
      {
        FontSize = smallTextSize,
        HorizontalOptions = LayoutOptions.Fill,
        LineBreakMode = LineBreakMode.TailTruncation,
        VerticalOptions = LayoutOptions.Fill,
        VerticalTextAlignment = TextAlignment.Center
      };
      Grid.SetColumn(createdLabel, 1);
      createdLabel.SetBinding(Label.TextProperty,
        new Binding(nameof(TransactionViewModel.Created), BindingMode.OneTime, stringFormat: "{0:dd.MM.yyyy.}"));
      grid.Children.Add(createdLabel);

      var partnerLabel = new Label
      {
        FontSize = smallTextSize,
        HorizontalOptions = LayoutOptions.Fill,
        LineBreakMode = LineBreakMode.TailTruncation,
        VerticalOptions = LayoutOptions.Fill,
        VerticalTextAlignment = TextAlignment.Center
      };
      Grid.SetColumn(partnerLabel, 2);
      partnerLabel.SetBinding(Label.TextProperty,
        new Binding(nameof(TransactionViewModel.PartnerName), BindingMode.OneTime));
      grid.Children.Add(partnerLabel);

      var rewardLabel = new Label
      {
        FontSize = smallTextSize,
        HorizontalOptions = LayoutOptions.Fill,
        HorizontalTextAlignment = TextAlignment.End,
        LineBreakMode = LineBreakMode.NoWrap,
        VerticalOptions = LayoutOptions.Fill,
        VerticalTextAlignment = TextAlignment.Center
      };
      Grid.SetColumn(rewardLabel, 3);
      rewardLabel.SetBinding(Label.TextProperty,
        new Binding(nameof(TransactionViewModel.RewardFormatted), BindingMode.OneTime));
      // While RewardIsPositive is true, the text takes PrimaryColor; otherwise the label keeps its
      // default colour.
      var positiveTrigger = new DataTrigger(typeof(Label))
      {
        Binding = new Binding("RewardIsPositive"),
        Value = "True"
      };
      positiveTrigger.Setters.Add(new Setter
      {
        Property = Label.TextColorProperty,
        Value = new DynamicResource("PrimaryColor")
      });
      rewardLabel.Triggers.Add(positiveTrigger);
      grid.Children.Add(rewardLabel);

      // The negative right margin pulls the glyph 5 into the grid's right padding.
      var glyphLabel = new Label
      {
        Margin = new Thickness(0, 0, -5, 0),
        HorizontalOptions = LayoutOptions.End,
        LineBreakMode = LineBreakMode.NoWrap,
        Style = (Style)Application.Current.Resources["GlyphLabel"],
        Text = "\uE95D",
        VerticalOptions = LayoutOptions.Fill,
        VerticalTextAlignment = TextAlignment.Center
      };
      Grid.SetColumn(glyphLabel, 4);
      glyphLabel.SetDynamicResource(Label.TextColorProperty, "StandardBorderColor");
      grid.Children.Add(glyphLabel);

      content.Content = grid;

      // A new cell and view tree is built on each call.
      return new ViewCell { View = content };
    }
  }
}
