/*
 * Fades a Label in when it first receives text, by reacting to its property changes. This applies
 * to any attached object, but only Labels are affected.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Behaviors
{
    public class FadeInBehavior : Behavior
    {
        protected override void OnAttachedTo(BindableObject bindable)
        {
            bindable.PropertyChanging += Bindable_PropertyChanging;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            bindable.PropertyChanging -= Bindable_PropertyChanging;
            base.OnDetachingFrom(bindable);
        }

        /// <summary>
        /// Because the handler is static, the same delegate is removed on detach no matter which
        /// instance added it.
        /// </summary>
        private static async void Bindable_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if(sender is Label label)
            {
                // PropertyChanging fires before the new value is stored, so Text still holds the
                // old value. For example, a change from "" to "5" fades in, while a change from
                // "4" to "5" doesn't.
                if ((e.PropertyName == "Text" && string.IsNullOrEmpty(label.Text)) ||
                    (e.PropertyName == "FormattedText" && label.FormattedText == null))
                {
                    label.Opacity = 0;
                    await label.FadeTo(1d, Helpers.AppConstants.FADE_DURATION);
                    label.Opacity = 1d;
                }
            }
        }
    }
}
