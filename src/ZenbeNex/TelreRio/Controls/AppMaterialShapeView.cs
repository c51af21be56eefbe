/*
 * Extends a XamarinBackgroundKit material shape view with four bindable properties (background
 * colour, border colour, ripple colour and elevation) and copies each onto the matching member of
 * its Background object when it changes. The base change notification runs first, then the value
 * named in that notification is written, and other properties pass through untouched.
 */
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class AppMaterialShapeView : XamarinBackgroundKit.Controls.MaterialShapeView
    {

        /// <summary>
        /// The defaults are Color.Default for the colours and zero for elevation, and all four bind
        /// two-way.
        /// </summary>
        public static readonly BindableProperty XBKBackgroundColorProperty      = BindableProperty.Create($"{nameof(XBKBackgroundColor)}",  typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKBorderColorProperty          = BindableProperty.Create($"{nameof(XBKBorderColor)}",      typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKRippleColorProperty          = BindableProperty.Create($"{nameof(XBKRippleColor)}",      typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKElevationProperty            = BindableProperty.Create($"{nameof(XBKElevation)}",        typeof(double),     typeof(AppMaterialContentView),     (double)0,  BindingMode.TwoWay, null);

        public Color      XBKBackgroundColor        { get { return (Color)GetValue(XBKBackgroundColorProperty); }           set { SetValue(XBKBackgroundColorProperty, value); } }
        public Color      XBKBorderColor            { get { return (Color)GetValue(XBKBorderColorProperty); }               set { SetValue(XBKBorderColorProperty, value); } }
        public Color      XBKRippleColor            { get { return (Color)GetValue(XBKRippleColorProperty); }               set { SetValue(XBKRippleColorProperty, value); } }
        public double     XBKElevation              { get { return (double)GetValue(XBKElevationProperty); }               set { SetValue(XBKElevationProperty, value); } }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Nothing is forwarded while Background is null, and this method does not go back and
            // apply earlier values once Background is set.
            if (Background != null)
            {
                if (propertyName == XBKBackgroundColorProperty.PropertyName)
                    Background.Color            = XBKBackgroundColor;
                else if (propertyName == XBKBorderColorProperty.PropertyName)
                    Background.BorderColor      = XBKBorderColor;
                else if (propertyName == XBKRippleColorProperty.PropertyName)
                    Background.RippleColor      = XBKRippleColor;
                else if (propertyName == XBKElevationProperty.PropertyName)
                    Background.Elevation        = XBKElevation;
            }
        }
    }
}
