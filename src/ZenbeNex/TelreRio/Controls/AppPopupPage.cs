/*
 * Base popup page that loads lazy content whenever it appears and releases its binding context and
 * lazy view once it leaves its parent. The constructor wraps ExecuteInitializeCommand in a
 * command, and OnAppearing executes that command. Because the command runs an async lambda,
 * OnAppearing returns as soon as loading first awaits and does not wait for the load to finish.
 * When Parent becomes null, Cleanup disposes whichever of the binding context and the stored lazy
 * view implement IDisposable. Subclasses can override both steps.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public abstract class AppPopupPage : PopupPage
    {
        public static readonly BindableProperty TranslateBottomPaddingProperty =
            BindableProperty.Create("TranslateBottomPadding", typeof(bool), typeof(AppPopupPage),
                false, BindingMode.OneWay);

        private ILazyView _lazyView;

        protected AppPopupPage()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS, system padding is applied to the left, top and right edges only, and the
                // bottom edge gets none.
                SystemPaddingSides = PaddingSide.Left | PaddingSide.Top | PaddingSide.Right;
            }
        }        

        protected ICommand InitializeCommand { get; }

        public bool TranslateBottomPadding
        {
            get => (bool)GetValue(TranslateBottomPaddingProperty);
            set => SetValue(TranslateBottomPaddingProperty, value);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitializeCommand.Execute(null);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (Parent == null)
            {
                Cleanup();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TranslateBottomPaddingProperty.PropertyName)
            {
                // A change to TranslateBottomPadding alone alters no child, so a layout pass is
                // forced to apply it.
                ForceLayout();
            }
        }

        protected virtual async Task ExecuteInitializeCommand()
        {
            if (Content is ILazyView lazyView)
            {
                // The view is stored before the await, so Cleanup can still dispose it if the page
                // is removed while loading is in progress.
                _lazyView = lazyView;
                await _lazyView.LoadContentAsync();
            }
        }

        protected virtual void Cleanup()
        {
            if (BindingContext is IDisposable bindingContext)
            {
                bindingContext.Dispose();
            }

            // The context is disposed first and cleared afterwards, so bindings stop pointing at
            // the disposed object.
            BindingContext = null;

            if (_lazyView is IDisposable view)
            {
                view.Dispose();
            }

            _lazyView = null;
        }
    }
}
