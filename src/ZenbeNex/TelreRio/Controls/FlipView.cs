/*
 * Content view that stacks a front view and a back view in one RelativeLayout, each stretched to
 * fill it from the top-left corner. A view is added only when its property is set to a non-null
 * value, and the back view is hidden as soon as it is added. OnMeasure can force an aspect ratio:
 * WidthRatio derives the width from the height, and HeightRatio is used only when WidthRatio is
 * not positive. IsFlipped, EnableHint and FlipCommand are only stored and exposed here.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class FlipView : ContentView
    {
        public static readonly BindableProperty FrontViewProperty =
            BindableProperty.Create(nameof(FrontView), typeof(View),
                typeof(FlipView), default(View), BindingMode.Default,
                propertyChanged: FrontViewPropertyChanged);        
        
        public static readonly BindableProperty BackViewProperty =
            BindableProperty.Create(nameof(BackView), typeof(View),
                typeof(FlipView), default(View), BindingMode.Default,
                propertyChanged: BackViewPropertyChanged);
        
        /// <summary>
        /// Width as a multiple of the measured height. The default of 0 leaves the measured size
        /// unchanged.
        /// </summary>
        public static readonly BindableProperty WidthRatioProperty =
            BindableProperty.Create(nameof(WidthRatio), typeof(double),
                typeof(FlipView), default(double), BindingMode.OneWay);     
        
        public static readonly BindableProperty HeightRatioProperty =
            BindableProperty.Create(nameof(HeightRatio), typeof(double),
                typeof(FlipView), default(double), BindingMode.OneWay);

        public static readonly BindableProperty IsFlippedProperty =
            BindableProperty.Create(nameof(IsFlipped), typeof(bool),
                typeof(FlipView), default(bool), BindingMode.OneWay);
        
        public static readonly BindableProperty EnableHintProperty =
            BindableProperty.Create(nameof(EnableHint), typeof(bool),
                typeof(FlipView), default(bool), BindingMode.OneWay);
        
        private readonly RelativeLayout _contentHolder;
        /// <summary>
        /// A plain field rather than a bindable property, so the FlipCommand setter raises its own
        /// change notification.
        /// </summary>
        private Command _flipCommand;
 
        public FlipView()
        {
            _contentHolder = new RelativeLayout();
            // A headless layout lets the renderer skip creating a native view for the
            // RelativeLayout while its children are still laid out.
            CompressedLayout.SetIsHeadless(_contentHolder, true);
            Content = _contentHolder;
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeRequest = base.OnMeasure(widthConstraint, heightConstraint);

            // Example: a minimum height of 100 with WidthRatio 1.5 gives a minimum of 150 by 100,
            // and a requested height of 200 gives a request of 300 by 200. The width from the base
            // measure is discarded.
            if (WidthRatio > 0)
            {
                var currentHeight = sizeRequest.Minimum.Height;
                var calculatedWidth = currentHeight * WidthRatio;
                sizeRequest.Minimum = new Size(calculatedWidth, currentHeight);
                
                var currentRequestHeight = sizeRequest.Request.Height;
                var calculatedRequestWidth = currentRequestHeight * WidthRatio;
                sizeRequest.Request = new Size(calculatedRequestWidth, currentRequestHeight);
            }
            else if (HeightRatio > 0)
            {
                var currentWidth = sizeRequest.Minimum.Width;
                var calculatedHeight = currentWidth * HeightRatio;
                sizeRequest.Minimum = new Size(currentWidth, calculatedHeight);
                
                var currentRequestWidth = sizeRequest.Request.Width;
                var calculatedRequestHeight = currentRequestWidth * HeightRatio;
                sizeRequest.Request = new Size(currentRequestWidth, calculatedRequestHeight);
            }

            return sizeRequest;
        }

        private static void FrontViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue != null && bindable is FlipView flipView)
            {
                // The x and y constraints pin the view to 0,0, and its width and height follow the
                // layout's size, so it fills the holder.
                flipView._contentHolder.Children.Add(
                    flipView.FrontView,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));
            }
        }

        public View FrontView
        {
            get => (View)GetValue(FrontViewProperty);
            set => SetValue(FrontViewProperty, value);
        }

        private static void BackViewPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            //Do the same for back view, but set it to hidden
            if (newvalue != null && bindable is FlipView flipView)
            {
                // The same constraints place the back view exactly over the front view.
                flipView._contentHolder.Children.Add(
                    flipView.BackView,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

                // A child added later draws on top, so the back view is hidden to keep the front
                // view showing.
                flipView.BackView.IsVisible = false;
            }
        }

        public View BackView
        {
            get => (View)GetValue(BackViewProperty);
            set => SetValue(BackViewProperty, value);
        }

        public double WidthRatio
        {
            get => (double)GetValue(WidthRatioProperty);
            set => SetValue(WidthRatioProperty, value);
        }

        public double HeightRatio
        {
            get => (double)GetValue(HeightRatioProperty);
            set => SetValue(HeightRatioProperty, value);
        }

        public bool IsFlipped
        {
            get => (bool)GetValue(IsFlippedProperty);
            set => SetValue(IsFlippedProperty, value);
        }

        public bool EnableHint
        {
            get => (bool)GetValue(EnableHintProperty);
            set => SetValue(EnableHintProperty, value);
        }

        public Command FlipCommand
        {
            get => _flipCommand;
            set
            {
                // Notification is raised only when a different command reference is assigned;
                // assigning the same instance again is silent.
                if (_flipCommand != value)
                {
                    _flipCommand = value;
                    OnPropertyChanged(nameof(FlipCommand));
                }

            }
        }
    }
}
