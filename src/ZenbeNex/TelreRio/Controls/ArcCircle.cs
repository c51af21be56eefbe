/*
 * Adds two bindable float angles, StartAngle and SweepAngle, to a BaseShape. Both default to 0, so
 * an arc whose SweepAngle is never set has no sweep. Binding either angle lets a value such as a
 * progress amount grow or shrink the slice.
 */
using Xamarin.Forms;
using XamarinBackgroundKit.Shapes;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// A pie slice: the part of a circle from StartAngle, running SweepAngle degrees clockwise.
    /// </summary>
    public class ArcCircle : BaseShape
    {
        public static readonly BindableProperty StartAngleProperty = BindableProperty.Create(nameof(StartAngle), typeof(float), typeof(ArcCircle), 0f);
        public static readonly BindableProperty SweepAngleProperty = BindableProperty.Create(nameof(SweepAngle), typeof(float), typeof(ArcCircle), 0f);

        public float StartAngle
        {
            get => (float)GetValue(StartAngleProperty);
            set => SetValue(StartAngleProperty, value);
        }

        public float SweepAngle
        {
            get => (float)GetValue(SweepAngleProperty);
            set => SetValue(SweepAngleProperty, value);
        }
    }
}
