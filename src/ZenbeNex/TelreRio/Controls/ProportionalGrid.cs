/*
 * Grid whose measured size keeps a fixed aspect ratio. A positive WidthRatio derives width from
 * the measured height; otherwise a positive HeightRatio derives height from the measured width.
 * When neither ratio is positive, the base measurement is returned unchanged. The same rule is
 * applied to both the minimum and the requested size.
 */
using FFImageLoading;
using System;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class ProportionalGrid : Grid
    {
        public static readonly BindableProperty WidthRatioProperty = BindableProperty.Create("WidthRatio", typeof(double), typeof(ProportionalGrid), 0.0);

        public static readonly BindableProperty HeightRatioProperty = BindableProperty.Create("HeightRatio", typeof(double), typeof(ProportionalGrid), 0.0);

        [Preserve]
        public ProportionalGrid()
        {
        }

        public double WidthRatio
        {
            get { return (double)GetValue(WidthRatioProperty); }
            set { SetValue(WidthRatioProperty, value); }
        }

        public double HeightRatio
        {
            get { return (double)GetValue(HeightRatioProperty); }
            set { SetValue(HeightRatioProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);

            // WidthRatio takes precedence when both ratios are positive.
            if (WidthRatio > 0)
            {
                // Width and height parameters may be Infinity --> Use Math.Min to determine final value

                var minHeight = Math.Min(sizeRequest.Minimum.Height, heightConstraint);

                // Example: a height of 100 with WidthRatio 1.5 gives a minimum width of 150.
                var minWidth = minHeight * WidthRatio;

                sizeRequest.Minimum = new Size(minWidth, minHeight);

                var requestHeight = Math.Min(sizeRequest.Request.Height, heightConstraint);

                var requestWidth = requestHeight * WidthRatio;

                sizeRequest.Request = new Size(requestWidth, requestHeight);
            }
            else if (HeightRatio > 0)
            {
                // Width and height parameters may be Infinity --> Use Math.Min to determine final value

                var minWidth = Math.Min(sizeRequest.Minimum.Width, widthConstraint);

                // Example: a width of 200 with HeightRatio 0.5 gives a minimum height of 100.
                var minHeight = minWidth * HeightRatio;

                sizeRequest.Minimum = new Size(minWidth, minHeight);

                var requestWidth = Math.Min(sizeRequest.Request.Width, widthConstraint);

                var requestHeight = requestWidth * HeightRatio;

                sizeRequest.Request = new Size(requestWidth, requestHeight);
            }

            // Returns the base measurement untouched when neither ratio is above zero.
            return sizeRequest;
        }
    }
}
