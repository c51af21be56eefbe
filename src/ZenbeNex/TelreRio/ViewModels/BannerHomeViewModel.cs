/*
 * Rotates through home-screen banner slides on a five-second timer and navigates to a slide's
 * route when it is tapped. UpdateBanner stops the timer and resets the index, current slide and
 * slide array. When the model has slides, it shows the first one at once and restarts the timer.
 * Each Timer_Elapsed tick shows Slides[CurrentSlideIndex] and advances the index, which wraps to 0
 * past the end. Dispose stops, detaches and disposes the timer.
 */
using System.Timers;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class BannerHomeViewModel : BaseViewModel
    {
        private const double CHANGE_SLIDE_FREQUENCY_MILISECONDS = 5000;

        private MobileAppBanner _currentSlide;
        public MobileAppBanner CurrentSlide
        {
            get => _currentSlide;
            set => SetProperty(ref _currentSlide, value);
        }

        private int _currentSlideIndex = 0;
        public int CurrentSlideIndex
        {
            get => _currentSlideIndex;
            // Any value at or past Slides.Length resets to 0, so with three slides the ticks show
            // indexes 0, 1, 2, 0.
            set
            {
                if (value >= Slides.Length)
                {
                    _currentSlideIndex = 0;
                    return;
                }
                _currentSlideIndex = value;
            }
        }

        private readonly Timer _timer = new Timer(CHANGE_SLIDE_FREQUENCY_MILISECONDS);

        private MobileAppBanner[] _slides = new MobileAppBanner[0];
        public MobileAppBanner[] Slides
        {
            get => _slides;
            set
            {
                _slides = value;
            }
        }

        public BannerHomeViewModel()
        {
            BannerNavigateCommand = new Command<MobileAppBanner>(async (x) => await ExecuteBannerNavigateCommand(x));

            _timer.Elapsed += Timer_Elapsed;
        }

        public Command BannerNavigateCommand { get; }

        /// <summary>
        /// Ignores taps while a navigation is in progress or when no banner is passed; the
        /// analytics event is sent before navigating.
        /// </summary>
        private async Task ExecuteBannerNavigateCommand(MobileAppBanner item)
        {
            if (IsNavigating) {
                return;
            }

            if (item == null) {
                return;
            }

            IsNavigating = true;

            try {
                AnalyticsHelper.TrySendEvent("homepage", "click_banner");
                await NavigationHelper.GoToRouteAsync(item.RouteName, item.RouteParameter);
            }
            finally {
                IsNavigating = false;
            }
        }

        public void UpdateBanner(MobileAppHomeBanner model)
        {
            _timer.Stop();

            CurrentSlideIndex = 0;
            CurrentSlide = null;
            Slides = new MobileAppBanner[0];

            if (model?.Slides?.Any() == true)
            {
                Slides = model.Slides.ToArray();

                // Called directly so the first slide appears without waiting a full interval.
                Timer_Elapsed(null, null);
                _timer.Start();
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Slides == null || Slides.Length == 0)
            {
                return;
            }

            // Ticks while the app is in the background are skipped without advancing the index.
            if (!App.IsInForeground)
            {
                return;
            }

            CurrentSlide = Slides[CurrentSlideIndex];
            CurrentSlideIndex++;
        }

        protected override void Dispose(bool disposing)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
