/*
 * Extends ListView with two additions: a command that fires as scrolling nears the end of the
 * items, and an optional row height that scales with the measured width. The ItemAppearing handler
 * compares each appearing item's index with the collection size minus RemainingItemsThreshold. It
 * runs the command when they line up, provided a command is set and can execute.
 */
using System;
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class AppListView : ListView
    {
        public static readonly BindableProperty RemainingItemsThresholdProperty =
            BindableProperty.Create("RemainingItemsThreshold", typeof(int), typeof(AppListView), -1, validateValue: (bindable, value) => (int)value >= -1);

        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty =
            BindableProperty.Create("RemainingItemsThresholdReachedCommand", typeof(ICommand), typeof(AppListView), null);

        public static readonly BindableProperty RemainingItemsThresholdReachedCommandParameterProperty =
            BindableProperty.Create("RemainingItemsThresholdReachedCommandParameter", typeof(object), typeof(AppListView), null);

        public static readonly BindableProperty RowHeightRatioProperty =
            BindableProperty.Create("RowHeightRatio", typeof(double), typeof(AppListView), 0d);

        public AppListView(ListViewCachingStrategy strategy) : base(strategy)
        {
            ItemAppearing += AppListView_ItemAppearing;
        }

        /// <summary>
        /// The parameterless constructor uses RecycleElement caching.
        /// </summary>
        public AppListView() : this(ListViewCachingStrategy.RecycleElement) { }

        public int RemainingItemsThreshold
        {
            get => (int)GetValue(RemainingItemsThresholdProperty);
            set => SetValue(RemainingItemsThresholdProperty, value);
        }

        public ICommand RemainingItemsThresholdReachedCommand
        {
            get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty);
            set => SetValue(RemainingItemsThresholdReachedCommandProperty, value);
        }

        public object RemainingItemsThresholdReachedCommandParameter
        {
            get => GetValue(RemainingItemsThresholdReachedCommandParameterProperty);
            set => SetValue(RemainingItemsThresholdReachedCommandParameterProperty, value);
        }

        public double RowHeightRatio
        {
            get => (double)GetValue(RowHeightRatioProperty);
            set => SetValue(RowHeightRatioProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var result = base.OnMeasure(widthConstraint, heightConstraint);
            // A ratio of zero or less leaves RowHeight as it is; for example, width 360 with ratio
            // 0.5 sets RowHeight to 180, rounded to an integer.
            if (RowHeightRatio > 0)
            {
                RowHeight = Convert.ToInt32(result.Request.Width * RowHeightRatio);
            }
            return result;
        }

        /// <summary>
        /// Each check exits quietly: a threshold of -1, no command, a command that cannot execute,
        /// or an ItemsSource that is not an ICollection (needed for Count) all mean nothing runs.
        /// </summary>
        private static void AppListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (!(sender is AppListView listView))
                return;

            if (listView.RemainingItemsThreshold == -1)
                return;

            if (listView.RemainingItemsThresholdReachedCommand == null)
                return;

            if (!listView.RemainingItemsThresholdReachedCommand.CanExecute(listView.RemainingItemsThresholdReachedCommandParameter))
                return;

            if (!(listView.ItemsSource is ICollection collection))
                return;

            // Equality fires the command only when that exact item appears: with 20 items and
            // threshold 5 it fires on index 14, and with threshold 0 on the last item, index 19.
            if (e.ItemIndex == collection.Count - listView.RemainingItemsThreshold - 1)
            {
                listView.RemainingItemsThresholdReachedCommand.Execute(listView.RemainingItemsThresholdReachedCommandParameter);
            }
        }
    }
}
