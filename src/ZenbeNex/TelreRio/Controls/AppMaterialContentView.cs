/*
 * Extends a XamarinBackgroundKit material content view in three ways: it adds bindable XBK
 * properties that are copied onto its Background object when they change, it can apply a fixed
 * aspect ratio during measurement, and it offers a virtual hook that runs when the nearest
 * enclosing Page appears. Setting an XBK property raises OnPropertyChanged, which writes the new
 * value to the matching Background member. OnParentSet finds the enclosing Page again each time
 * the view gets a new parent and moves the Appearing subscription to that page. OnMeasure lets the
 * base compute a size and then rewrites one dimension from the other.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class AppMaterialContentView : XamarinBackgroundKit.Controls.MaterialContentView
    {
        /// <summary>
        /// A positive WidthRatio makes the measured width equal the measured height times this
        /// value. Zero, the default, or a negative value turns it off.
        /// </summary>
        public static readonly BindableProperty WidthRatioProperty  = BindableProperty.Create($"{nameof(WidthRatio)}", typeof(double),      typeof(AppMaterialContentView), (double)0,  BindingMode.TwoWay, null);
        /// <summary>
        /// Used only when WidthRatio is not positive: the measured height becomes the measured
        /// width times this value.
        /// </summary>
        public static readonly BindableProperty HeightRatioProperty = BindableProperty.Create($"{nameof(HeightRatio)}", typeof(double),     typeof(AppMaterialContentView), (double)0,  BindingMode.TwoWay, null);

        
        /// <summary>
        /// Each XBK property mirrors one member of Background, and OnPropertyChanged copies it over
        /// when it changes. The defaults are Color.Default, zero, false or an empty CornerRadius.
        /// </summary>
        public static readonly BindableProperty XBKBackgroundColorProperty      = BindableProperty.Create($"{nameof(XBKBackgroundColor)}",  typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKBorderColorProperty          = BindableProperty.Create($"{nameof(XBKBorderColor)}",      typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKBorderWidthProperty          = BindableProperty.Create($"{nameof(XBKBorderWidth)}",      typeof(double),     typeof(AppMaterialContentView),     (double)0,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKRippleColorProperty          = BindableProperty.Create($"{nameof(XBKRippleColor)}",      typeof(Color),      typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKIsRippleEnabledProperty      = BindableProperty.Create($"{nameof(XBKIsRippleEnabled)}",  typeof(bool),       typeof(AppMaterialContentView),         false,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKElevationProperty            = BindableProperty.Create($"{nameof(XBKElevation)}",        typeof(double),     typeof(AppMaterialContentView),     (double)0,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKCornerRadiusProperty         = BindableProperty.Create($"{nameof(XBKCornerRadius)}",     typeof(CornerRadius),      typeof(AppMaterialContentView),     new CornerRadius(),  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKShadowColorProperty          = BindableProperty.Create($"{nameof(XBKShadowColor)}",      typeof(Color),  typeof(AppMaterialContentView), Color.Default,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKDashGapProperty              = BindableProperty.Create($"{nameof(XBKDashGap)}",          typeof(double), typeof(AppMaterialContentView),     (double)0,  BindingMode.TwoWay, null);
        public static readonly BindableProperty XBKDashWidthProperty            = BindableProperty.Create($"{nameof(XBKDashWidth)}",        typeof(double), typeof(AppMaterialContentView),     (double)0,  BindingMode.TwoWay, null);

        public double  WidthRatio   { get { return (double)GetValue(WidthRatioProperty); }    set { SetValue(WidthRatioProperty, value); } }
        public double  HeightRatio  { get { return (double)GetValue(HeightRatioProperty); }    set { SetValue(HeightRatioProperty, value); } }

        public Color      XBKBackgroundColor        { get { return (Color)GetValue(XBKBackgroundColorProperty); }           set { SetValue(XBKBackgroundColorProperty, value); } }
        public Color      XBKBorderColor            { get { return (Color)GetValue(XBKBorderColorProperty); }               set { SetValue(XBKBorderColorProperty, value); } }
        public double     XBKBorderWidth            { get { return (double)GetValue(XBKBorderWidthProperty); }               set { SetValue(XBKBorderWidthProperty, value); } }
        public Color      XBKRippleColor            { get { return (Color)GetValue(XBKRippleColorProperty); }               set { SetValue(XBKRippleColorProperty, value); } }
        public bool       XBKIsRippleEnabled        { get { return (bool)GetValue(XBKIsRippleEnabledProperty); }           set { SetValue(XBKIsRippleEnabledProperty, value); } }
        public double     XBKElevation              { get { return (double)GetValue(XBKElevationProperty); }               set { SetValue(XBKElevationProperty, value); } }
        public CornerRadius      XBKCornerRadius    { get { return (CornerRadius)GetValue(XBKCornerRadiusProperty); }              set { SetValue(XBKCornerRadiusProperty, value); } }     
        public Color      XBKShadowColor            { get { return (Color)GetValue(XBKShadowColorProperty); }               set { SetValue(XBKShadowColorProperty, value); } }
        public double     XBKDashGap                { get { return (double)GetValue(XBKDashGapProperty); }                 set { SetValue(XBKDashGapProperty, value); } }
        public double     XBKDashWidth              { get { return (double)GetValue(XBKDashWidthProperty); }               set { SetValue(XBKDashWidthProperty, value); } }



        /// <summary>
        /// The page whose Appearing event this view is subscribed to, or null. OnParentSet keeps at
        /// most one such subscription at a time.
        /// </summary>
        Page _parentPage;

        public AppMaterialContentView() : base()
        {
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Unsubscribe from the previous page before searching again, so a view with a new
            // parent neither leaves a handler on the old page nor receives that page's Appearing
            // events.
            if (_parentPage != null)
            {
                _parentPage.Appearing -= ParentPage_Appearing;
                _parentPage = null;
            }

            Element parent = this.Parent;

            // Walk up the tree to the nearest Page ancestor. If there is none, or the view has
            // been removed and Parent is null, _parentPage ends up null and no handler is
            // attached.
            while (parent != null && !(parent is Page))
                parent = parent.Parent;

            _parentPage = parent as Page;

            if (_parentPage != null)
                _parentPage.Appearing += ParentPage_Appearing;
        }

        void ParentPage_Appearing(object sender, EventArgs e)
        {
            // Passes the stored page rather than sender. They are the same object, because the
            // handler is only ever attached to _parentPage.
            OnParentPageAppearing(_parentPage);
        }

        /// <summary>
        /// Override point for subclasses; the default does nothing. It is called on every Appearing
        /// of the enclosing page, so it can run many times.
        /// </summary>
        protected virtual void OnParentPageAppearing(Page parentPage)
        {

        }


        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            SizeRequest result = base.OnMeasure(widthConstraint, heightConstraint);

            // WidthRatio wins when both ratios are positive. The height is capped at the height
            // constraint and the width is derived from it, and the width computed by the base is
            // discarded. For example, a requested height of 50 under a constraint of 40 with
            // WidthRatio 2 gives a size of 80 x 40.
            if (WidthRatio > 0)
            {
                // The minimum size is recomputed the same way, so it stays in proportion with the
                // request.
                double   heightMinimumLimited           = Math.Min(result.Minimum.Height,  heightConstraint);
                double   widthMinimumLimittedByRatio    = heightMinimumLimited * this.WidthRatio;

                result.Minimum = new Size(widthMinimumLimittedByRatio, heightMinimumLimited);


                double heightLimited            = Math.Min(result.Request.Height, heightConstraint);
                double widthLimittedByRatio     = heightLimited * this.WidthRatio;

                result.Request = new Size(widthLimittedByRatio, heightLimited);
            }
            else if (HeightRatio > 0)
            {
                // Mirror of the branch above: the width is capped by widthConstraint and the
                // height is derived from it. For example, a requested width of 120 under a
                // constraint of 100 with HeightRatio 0.5 gives a size of 100 x 50.
                double   widthMinimumLimited     = Math.Min(result.Minimum.Width, widthConstraint);
                double heigthMinimumLimittedByRatio     = widthMinimumLimited * this.HeightRatio;

                result.Minimum = new Size(widthMinimumLimited, heigthMinimumLimittedByRatio);

                double     widthLimited     = Math.Min(result.Request.Width,  widthConstraint);
                double heightLimittedByRatio    = widthLimited * this.HeightRatio;

                result.Request = new Size(widthLimited, heightLimittedByRatio);

            }

            return result;

        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Values are forwarded only while Background exists. A change made while it is null is
            // not copied by this method.
            if (Background != null)
            {
                // Only the property named in this notification is copied, so each change writes a
                // single Background member.
                if (propertyName == XBKBackgroundColorProperty.PropertyName)
                    Background.Color            = XBKBackgroundColor;
                else if (propertyName == XBKBorderColorProperty.PropertyName)
                    Background.BorderColor      = XBKBorderColor;
                else if (propertyName == XBKBorderWidthProperty.PropertyName)
                    Background.BorderWidth      = XBKBorderWidth;
                else if (propertyName == XBKRippleColorProperty.PropertyName)
                    Background.RippleColor      = XBKRippleColor;
                else if (propertyName == XBKElevationProperty.PropertyName)
                    Background.Elevation        = XBKElevation;
                else if (propertyName == XBKIsRippleEnabledProperty.PropertyName)
                    Background.IsRippleEnabled  = XBKIsRippleEnabled;
                else if (propertyName == XBKCornerRadiusProperty.PropertyName)
                    Background.CornerRadius     = XBKCornerRadius;
                else if (propertyName == XBKShadowColorProperty.PropertyName)
                    Background.ShadowColor      = XBKShadowColor;
                else if (propertyName == XBKDashGapProperty.PropertyName)
                    Background.DashGap          = XBKDashGap;
                else if (propertyName == XBKDashWidthProperty.PropertyName)
                    Background.DashWidth        = XBKDashWidth;
            }
        }

    }
}
