/*
 * Draws a pie chart as a Grid of stacked AppMaterialShapeView arcs, with one slice per ItemsSource
 * entry in list order, all sharing one cell. Setting ItemsSource rebuilds every slice, and each
 * slice's sweep is its share of the total value. Tapping a slice toggles SelectedItemIndex, and
 * the change handler animates the old and new slices between normal and enlarged scale. Width and
 * height requests are mirrored to keep the chart square.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XamarinBackgroundKit.Controls;
using XamarinBackgroundKit.Shapes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Models;

namespace ZenbeNex.TelreRio.Controls
{
    public class PieChartView : Grid
    {
        private const double NORMAL_SCALE = 1;
        /// <summary>
        /// A selected slice is drawn 10% larger than the others.
        /// </summary>
        private const double SELECTED_SCALE = 1.1;

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList<IChartItem>), typeof(PieChartView));

        /// <summary>
        /// -1 means no slice is selected and is also the value SetupChart resets to.
        /// </summary>
        public static readonly BindableProperty SelectedItemIndexProperty = BindableProperty.Create(nameof(SelectedItemIndex), typeof(int), typeof(PieChartView), defaultValue: -1, propertyChanged: OnSelectedItemIndexPropertyChanged);

        /// <summary>
        /// Degrees added to the start angle of the first slice; each later slice starts where the
        /// previous one ends.
        /// </summary>
        public static readonly BindableProperty StartAngleOffsetProperty = BindableProperty.Create(nameof(StartAngleOffset), typeof(int), typeof(PieChartView));

        [Preserve]
        public PieChartView()
        {
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;
        }

        public IList<IChartItem> ItemsSource
        {
            get { return (IList<IChartItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static async void OnSelectedItemIndexPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is PieChartView pieChartView) || !(oldValue is int oldIndex) || !(newValue is int newIndex))
                return;

            // Child positions match item positions because SetupChart adds one child per item in
            // order; an empty Children list, as during a rebuild, skips the animation.
            if (pieChartView.Children?.Count > 0)
            {
                var oldMaterialShapeView = oldIndex == -1 ? null : pieChartView.Children[oldIndex] as MaterialShapeView;
                var newMaterialShapeView = newIndex == -1 ? null : pieChartView.Children[newIndex] as MaterialShapeView;
                // Runs both animations at once: the old slice shrinks back, and the new slice
                // toggles, growing if it is at normal scale and shrinking if it is already
                // enlarged.
                await Task.WhenAll
                (
                    oldMaterialShapeView == null ? Task.CompletedTask : oldMaterialShapeView.ScaleTo(NORMAL_SCALE),
                    newMaterialShapeView == null ? Task.CompletedTask : newMaterialShapeView.ScaleTo(newMaterialShapeView.Scale == NORMAL_SCALE ? SELECTED_SCALE : NORMAL_SCALE)
                );
            }
        }

        public int SelectedItemIndex
        {
            get { return (int)GetValue(SelectedItemIndexProperty); }
            set { SetValue(SelectedItemIndexProperty, value); }
        }

        public int StartAngleOffset
        {
            get { return (int)GetValue(StartAngleOffsetProperty); }
            set { SetValue(StartAngleOffsetProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Setting the other request raises this method again, but that call assigns the same
            // value back, so no further change notification occurs and the pair stays equal.
            if (propertyName == WidthRequestProperty.PropertyName)
                HeightRequest = WidthRequest;

            else if (propertyName == HeightRequestProperty.PropertyName)
                WidthRequest = HeightRequest;

            else if (propertyName == ItemsSourceProperty.PropertyName)
                SetupChart();
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);

            // Subscribing here and unsubscribing in OnChildRemoved ties the handler to membership,
            // so Children.Clear in SetupChart also detaches the old slices.
            if (child is AppMaterialShapeView shapeView)
                shapeView.Clicked += ShapeView_Clicked;
        }

        protected override void OnChildRemoved(Element child)
        {
            base.OnChildRemoved(child);

            if (child is AppMaterialShapeView shapeView)
                shapeView.Clicked -= ShapeView_Clicked;
        }

        private void SetupChart()
        {
            // Clearing before the index reset means the selection handler sees no children and
            // does not index into removed slices.
            Children.Clear();
            SelectedItemIndex = -1;

            if ((ItemsSource?.Count ?? 0) == 0)
                return;

            // Example: values 1, 1 and 2 sum to 4, giving sweeps of 90, 90 and 180 degrees that
            // start at 0, 90 and 180 when StartAngleOffset is 0.
            var sum = ItemsSource.Sum(x => x.Value);

            var startAngle = (float)StartAngleOffset;

            foreach (var item in ItemsSource)
            {
                var sweepAngle = (float)(item.Value / sum * 360);

                Children.Add(new AppMaterialShapeView
                {
                    Scale = NORMAL_SCALE,
                    BindingContext = item,
                    Shape = new ArcCircle
                    {
                        StartAngle = startAngle,
                        SweepAngle = sweepAngle
                    },
                    Background = new Background
                    {
                        Elevation = Device.RuntimePlatform == Device.Android ? 1 : 0,
                        Color = item.BackgroundColor,
                        RippleColor = Color.FromRgba(255, 255, 255, 150),
                        IsRippleEnabled = true
                    },

                });

                // Accumulates the sweep, so slices follow each other without gaps around the
                // circle.
                startAngle += sweepAngle;
            }

            this.InvalidateLayout();
        }

        private void ShapeView_Clicked(object sender, System.EventArgs e)
        {
            if (sender is MaterialShapeView materialShapeView)
            {
                var newSelectedIndex = Children.IndexOf(materialShapeView);

                // Tapping the selected slice again clears the selection (-1); tapping any other
                // slice selects it.
                SelectedItemIndex = newSelectedIndex == SelectedItemIndex ? -1 : newSelectedIndex;
            }
        }
    }
}
