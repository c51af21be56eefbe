// Stand-in for XamarinBackgroundKit's Background and BgProviderExtension (compiled into the app's assembly).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinBackgroundKit.Controls;

namespace XamarinBackgroundKit.Controls
{
    /// <summary>
    /// How a material view is painted: fill, corners, shadow, border and ripple. There is no
    /// renderer, so the values are kept for whoever shows the view.
    /// </summary>
    public class Background : BindableObject
    {
        public static readonly BindableProperty ColorProperty = Create(nameof(Color), typeof(Color), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = Create(nameof(CornerRadius), typeof(CornerRadius), new CornerRadius());
        public static readonly BindableProperty ElevationProperty = Create(nameof(Elevation), typeof(double), 0d);
        public static readonly BindableProperty ShadowColorProperty = Create(nameof(ShadowColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderColorProperty = Create(nameof(BorderColor), typeof(Color), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = Create(nameof(BorderWidth), typeof(double), 0d);
        public static readonly BindableProperty DashGapProperty = Create(nameof(DashGap), typeof(double), 0d);
        public static readonly BindableProperty DashWidthProperty = Create(nameof(DashWidth), typeof(double), 0d);
        public static readonly BindableProperty RippleColorProperty = Create(nameof(RippleColor), typeof(Color), Color.Default);
        public static readonly BindableProperty IsRippleEnabledProperty = Create(nameof(IsRippleEnabled), typeof(bool), false);

        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public double Elevation { get => (double)GetValue(ElevationProperty); set => SetValue(ElevationProperty, value); }
        public Color ShadowColor { get => (Color)GetValue(ShadowColorProperty); set => SetValue(ShadowColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public double DashGap { get => (double)GetValue(DashGapProperty); set => SetValue(DashGapProperty, value); }
        public double DashWidth { get => (double)GetValue(DashWidthProperty); set => SetValue(DashWidthProperty, value); }
        public Color RippleColor { get => (Color)GetValue(RippleColorProperty); set => SetValue(RippleColorProperty, value); }
        public bool IsRippleEnabled { get => (bool)GetValue(IsRippleEnabledProperty); set => SetValue(IsRippleEnabledProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(Background), defaultValue);
        }
    }
}

namespace XamarinBackgroundKit.MarkupExtensions
{
    /// <summary>
    /// <c>{xbk:BgProvider Color=…, CornerRadius=…}</c>: a Background set up in XAML, handing itself on.
    /// </summary>
    public class BgProviderExtension : Background, IMarkupExtension<Background>
    {
        public Background ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
