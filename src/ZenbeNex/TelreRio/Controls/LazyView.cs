/*
 * Defers building a TView until LoadContentAsync runs, and shows a centred spinning
 * ActivityIndicator until then. Loading is started by a caller, or automatically when a non-null
 * binding context arrives and LoadWithBindingContext is true. If connectivity is required and
 * missing, an OfflineView is shown instead, and its InternetAccessGained event restores the
 * indicator and retries the load. The view itself is created on the main thread, after an optional
 * delay and with an optional fade-in. Dispose releases a disposable binding context and the
 * current content.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Views;

namespace ZenbeNex.TelreRio.Controls
{
    public class LazyView<TView> : ContentView, ILazyView, IDisposable where TView : View, new()
    {
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(LazyView<TView>), Color.Default);

        public static readonly BindableProperty FadeInContentProperty = BindableProperty.Create(nameof(FadeInContent), typeof(bool), typeof(LazyView<TView>), true);

        public static readonly BindableProperty LoadWithBindingContextProperty = BindableProperty.Create(nameof(LoadWithBindingContext), typeof(bool), typeof(LazyView<TView>), false);

        public static readonly BindableProperty RequireInternetConnectivityProperty = BindableProperty.Create(nameof(RequireInternetConnectivity), typeof(bool), typeof(LazyView<TView>), false);

        public static readonly BindableProperty LoadDelayProperty = BindableProperty.Create(nameof(LoadDelay), typeof(int), typeof(LazyView<TView>), 10);

        private readonly ActivityIndicator _activityIndicator;
        /// <summary>
        /// Set only once the connectivity check has passed, so offline attempts can still be
        /// retried; once set, later calls return at once.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Guards Dispose so the binding context and content are released only on the first call.
        /// </summary>
        private bool _disposed;

        public LazyView()
        {
            BindingContext = null;

            _activityIndicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = true
            };

            Content = _activityIndicator;
        }

        public Color IndicatorColor
        {
            get { return (Color)GetValue(IndicatorColorProperty); }
            set { SetValue(IndicatorColorProperty, value); }
        }

        public bool FadeInContent
        {
            get { return (bool)GetValue(FadeInContentProperty); }
            set { SetValue(FadeInContentProperty, value); }
        }

        public bool LoadWithBindingContext
        {
            get { return (bool)GetValue(LoadWithBindingContextProperty); }
            set { SetValue(LoadWithBindingContextProperty, value); }
        }

        public bool RequireInternetConnectivity
        {
            get { return (bool)GetValue(RequireInternetConnectivityProperty); }
            set { SetValue(RequireInternetConnectivityProperty, value); }
        }

        public int LoadDelay
        {
            get { return (int)GetValue(LoadDelayProperty); }
            set { SetValue(LoadDelayProperty, value); }
        }

        public event EventHandler ContentLoading;

        /// <summary>
        /// An async void override; failures inside LoadContentAsync are caught and logged there, so
        /// nothing escapes to this caller.
        /// </summary>
        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null && LoadWithBindingContext)
                await LoadContentAsync();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The null check covers property changes raised before the constructor assigns the
            // indicator, such as the BindingContext assignment that runs first.
            if (propertyName == nameof(IndicatorColor) && _activityIndicator != null)
                _activityIndicator.Color = IndicatorColor;
        }

        public async Task LoadContentAsync()
        {
            if (_isLoaded)
                return;

            // Checked before _isLoaded is set, so a call that shows the offline view leaves the
            // control free to load on a later call.
            if (RequireInternetConnectivity && !ConnectivityHelper.HasInternetAccess)
            {
                CreateOfflineView();
                return;
            }

            // Set before the first await, so a second call made while the transition is awaited
            // returns early; a failure below does not reset it, so a failed load is not retried.
            _isLoaded = true;

            try
            {
                ContentLoading?.Invoke(this, EventArgs.Empty);

                // Waits for NavigationHelper.FinishTransition, told whether the parent is an
                // AppPopupPage, before the view is built.
                await NavigationHelper.FinishTransition(Parent is AppPopupPage);

                // Only posts work to the main thread, so the awaited task finishes before the
                // TView exists.
                CreateContentView();
            }

            catch (Exception e)
            {
                ExceptionHelper.Log(e);
            }
        }
        private void CreateContentView()
        {
            // Exceptions thrown in this posted lambda cannot reach the caller's try block, so they
            // are caught and logged here.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // LoadDelay is in milliseconds (default 10); a value of zero or below skips
                    // the wait.
                    if (LoadDelay > 0)
                        await Task.Delay(LoadDelay);

                    var contentView = new TView();

                    Content = contentView;

                    if (FadeInContent)
                    {
                        // Starting at zero opacity keeps the new view from appearing fully drawn
                        // before the fade begins.
                        contentView.Opacity = 0;

                        await contentView.FadeTo(1, AppConstants.FADE_DURATION);

                        // Forces full opacity even if FadeTo ends early, for example when the
                        // animation is cancelled.
                        contentView.Opacity = 1;
                    }
                }

                catch (Exception e)
                {
                    ExceptionHelper.Log(e);
                }
            });
        }

        private void CreateOfflineView()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    var offlineView = new OfflineView();

                    offlineView.InternetAccessGained += OfflineView_InternetAccessGained;

                    Content = offlineView;
                }

                catch (Exception e)
                {
                    ExceptionHelper.Log(e);
                }
            });

        }

        /// <summary>
        /// Unsubscribes first, so each offline view triggers at most one retry; if the connection
        /// is lost again, LoadContentAsync shows a fresh OfflineView.
        /// </summary>
        private async void OfflineView_InternetAccessGained(object sender, EventArgs e)
        {
            if (sender is OfflineView offlineView)
            {
                offlineView.InternetAccessGained -= OfflineView_InternetAccessGained;

                Content = _activityIndicator;

                await LoadContentAsync();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases nothing when disposing is false, because this class holds no unmanaged state.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                // Only a disposable binding context is disposed and cleared; any other context is
                // left in place.
                if (BindingContext is IDisposable bindingContext)
                {
                    bindingContext.Dispose();

                    BindingContext = null;
                }

                if (Content is IDisposable content)
                    content.Dispose();

                // Content is cleared whether or not it was disposable.
                Content = null;
            }
        }
    }
}
