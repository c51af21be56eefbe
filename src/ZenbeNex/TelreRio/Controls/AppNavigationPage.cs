/*
 * A navigation page with an added bindable Transition choice. The value is only stored here and
 * defaults to Default.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class AppNavigationPage : NavigationPage
    {
        public static readonly BindableProperty TransitionProperty          = BindableProperty.Create($"{nameof(Transition)}",          typeof(TransitionType), typeof(AppNavigationPage), TransitionType.Default, BindingMode.TwoWay, null);

        /// <summary>
        /// None is -1, so Default is 0 and the remaining values count up from 1.
        /// </summary>
        public enum TransitionType { None = -1, Default, Fade, Flip, Scale, SlideFromLeft, SlideFromRight, SlideFromTop, SlideFromBottom }

        public TransitionType   Transition  { get { return (TransitionType)GetValue(TransitionProperty); }    set { SetValue(TransitionProperty, value); } }

        public AppNavigationPage() : base()
        {
        }

        public AppNavigationPage(Page root) : base(root)
        {
        }
    }
}
