/*
 * Base behavior that remembers the element it is attached to and keeps its own BindingContext
 * equal to that element's. Subclasses can read AssociatedObject and rely on the behavior's
 * bindings resolving against the element's context.
 */
using System;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Behaviors
{
    public abstract class BindableObjectBehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        private void OnBindingContextChanged(object sender, EventArgs e) => OnBindingContextChanged();

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            // A null context is not copied, so the behavior keeps its own context until the
            // element gets one; the subscription below picks up that later change.
            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);

            // The handler is removed before AssociatedObject is cleared, so a late context change
            // can't reach the override below with a null element.
            bindable.BindingContextChanged -= OnBindingContextChanged;

            AssociatedObject = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
