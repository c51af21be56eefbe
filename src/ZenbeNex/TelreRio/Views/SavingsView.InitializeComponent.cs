/*
 * Builds the savings screen in code as a pull-to-refresh scroll holding a year picker, an
 * aggregated list and a partner carousel, each shown or hidden by view-model flags.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SavingsView : AppContentView
    {
        public SavingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No binding names a source, so each one resolves against whatever BindingContext this
        /// view inherits.
        /// </summary>
        private void InitializeComponent()
        {
            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.CommandProperty, nameof(SavingsViewModel.RefreshCommand));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(SavingsViewModel.IsRefreshing), BindingMode.TwoWay);

            var content = new StackLayout();

            var yearPicker = new Picker();
            yearPicker.SetBinding(Picker.SelectedIndexProperty, nameof(SavingsViewModel.SelectedYear), BindingMode.TwoWay);
            yearPicker.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasMultipleAnalyticYears));
            yearPicker.SetBinding(Picker.ItemsSourceProperty, nameof(SavingsViewModel.AnalyticYears));
            content.Children.Add(yearPicker);

            var yearSeparator = new BoxView { HeightRequest = 1 };
            yearSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasMultipleAnalyticYears));
            content.Children.Add(yearSeparator);

            var aggregatedSeparator = new BoxView { HeightRequest = 1 };
            aggregatedSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasAggregatedSavings));
            content.Children.Add(aggregatedSeparator);

            var aggregatedList = new StackLayout();
            aggregatedList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SavingsViewModel.AggregatedSavings));
            aggregatedList.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasAggregatedSavings));
            content.Children.Add(aggregatedList);

            var partnerSeparator = new BoxView { HeightRequest = 1 };
            partnerSeparator.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasPartnerSavings));
            content.Children.Add(partnerSeparator);

            var partnerChartContainer = new StackLayout();
            partnerChartContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasPartnerSavings));

            var partnerIndicator = new IndicatorView();
            partnerIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasPartnerSavings));

            var partnerChart = new CarouselView { IndicatorView = partnerIndicator };
            partnerChart.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasPartnerSavings));
            partnerChart.SetBinding(ItemsView.ItemsSourceProperty, nameof(SavingsViewModel.PartnerSavingsChartData));
            partnerChart.SetBinding(CarouselView.PositionProperty, nameof(SavingsViewModel.SelectedPartnerSavingIndex), BindingMode.TwoWay);

            partnerChartContainer.Children.Add(partnerChart);
            partnerChartContainer.Children.Add(partnerIndicator);
            content.Children.Add(partnerChartContainer);

            var partnerList = new StackLayout();
            partnerList.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SavingsViewModel.PartnerSavings));
            partnerList.SetBinding(VisualElement.IsVisibleProperty, nameof(SavingsViewModel.HasPartnerSavings));
            content.Children.Add(partnerList);

            refreshView.Content = new ScrollView { Content = content };
            Content = refreshView;
        }
    }
}
