using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
    /// <summary>
    /// Shows offline content in overlay mode.
    /// </summary>
    public partial class OfflineView : ContentView, IDisposable
    {
        // Properties

        private bool _disposed;

        // Events

        /// <summary>
        /// Signals that internet access has been gained.
        /// </summary>
        public event EventHandler InternetAccessGained;

        /// <summary>
        /// Set before invoking, so InternetAccessGained fires at most once per view, whichever of
        /// retry or a connectivity change reports access first.
        /// </summary>
        private bool _internetAccessGainedEventInvoked;

        // Constructors

        public OfflineView()
        {
            InitializeComponent();

            // Check internet each time connection changes.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        // OfflineView

        /// <summary>
        /// Disposes the view once it is removed from its parent.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the view was removed; disposing detaches the static Connectivity
            // handler, which would otherwise keep this view alive.
            if (Parent is null)
                Dispose();
        }

        // Event Handlers

        /// <summary>
        /// Returns pressed event back to view that uses the offline content.
        /// </summary>
        private void RetryButton_Clicked(object sender, EventArgs e)
        {
            if (!ConnectivityHelper.HasInternetAccess)
                return;

            SendInternetAccessGained();
        }

        /// <summary>
        /// Checks whether connectivity has been gained.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (!ConnectivityHelper.HasInternetAccess)
                return;

            // Look for internet access only once.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            SendInternetAccessGained();
        }

        /// <summary>
        /// Dispatch new event with current thread and event safety checks.
        /// </summary>
        private void SendInternetAccessGained()
        {
            // Checked before the once-only flag, so a signal skipped in the background can still
            // be sent later; the connectivity handler has already unsubscribed by then, leaving
            // only the retry button.
            if (!App.IsInForeground)
                return;

            if (_internetAccessGainedEventInvoked)
                return;

            _internetAccessGainedEventInvoked = true;

            InternetAccessGained?.Invoke(this, EventArgs.Empty);
        }

        // IDisposable

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Repeat calls, such as an explicit Dispose after removal, do nothing.
            if (_disposed)
                return;

            _disposed = true;

            if (disposing)
            {
                // Dispose managed resources.
                Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            }
        }
    }
}
