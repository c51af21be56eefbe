/*
 * Finds the nearest Page above this view and forwards that page's Appearing and Disappearing
 * events to virtual hooks that subclasses override. The lookup runs whenever this view gets a new
 * parent, and again when any layout between it and the page changes its own Parent. Each run first
 * unhooks the previous page and ancestors, then walks up and subscribes afresh, so handlers are
 * never doubled. Disposing releases a disposable binding context and content, and then detaches
 * the content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public abstract class AppContentView : ContentView, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Layouts between this view and the page, kept so their PropertyChanged handlers can be
        /// removed on the next lookup.
        /// </summary>
        private readonly List<Element> _ancestors = new List<Element>();

        protected AppContentView()
        {
        }

        protected Page ParentPage { get; private set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdateParentPage();
        }

        private void UpdateParentPage()
        {
            // The old page is unhooked before the walk, so moving the view to another page stops
            // events from the first one.
            if (ParentPage != null)
            {
                ParentPage.Appearing -= ParentPage_Appearing;
                ParentPage.Disappearing -= ParentPage_Disappearing;
                ParentPage = null;
            }

            foreach (Element ancestor in _ancestors)
            {
                ancestor.PropertyChanged -= Ancestor_PropertyChanged;
            }
            _ancestors.Clear();

            Element current = Parent;
            while (current != null && !(current is Page))
            {
                // Watch each layout in between, so the lookup runs again when it gets a parent later.
                current.PropertyChanged += Ancestor_PropertyChanged;
                _ancestors.Add(current);
                current = current.Parent;
            }

            // Null when the view is detached or no ancestor is a Page; then no page events are hooked
            // and SetPageTitle does nothing.
            ParentPage = current as Page;

            if (ParentPage != null)
            {
                ParentPage.Appearing += ParentPage_Appearing;
                ParentPage.Disappearing += ParentPage_Disappearing;
            }
        }

        private void ParentPage_Appearing(object sender, EventArgs e)
        {
            OnParentPageAppearing(ParentPage);
        }

        private void ParentPage_Disappearing(object sender, EventArgs e)
        {
            OnParentPageDisappearing(ParentPage);
        }

        private void Ancestor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Parent change can alter which page sits above, so other property changes do
            // not trigger a lookup.
            if (e.PropertyName == nameof(Parent))
            {
                UpdateParentPage();
            }
        }

        protected virtual void OnParentPageAppearing(Page parentPage)
        {
        }

        protected virtual void OnParentPageDisappearing(Page parentPage)
        {
        }

        protected void SetPageTitle(string title)
        {
            if (ParentPage != null)
            {
                ParentPage.Title = title;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, because the flag is set before any disposal work.
            if (_disposed) return;

            _disposed = true;

            if (disposing)
            {
                if (BindingContext is IDisposable vmDisposable)
                {
                    vmDisposable.Dispose();
                    // BindingContext is cleared only when it was disposable; any other context
                    // stays in place.
                    BindingContext = null;
                }

                if (Content is IDisposable contentDisposable)
                {
                    contentDisposable.Dispose();
                }

                // Content is set to null even when it is not disposable.
                Content = null;
            }
        }
    }
}
