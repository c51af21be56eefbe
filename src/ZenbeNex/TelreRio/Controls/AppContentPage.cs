using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls.Templates;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// Base of the app's pages. It draws its own navigation bar from NavigatablePageTemplate (title,
    /// title footer, menu and back buttons, action items), carries the route it was opened by,
    /// loads its lazy content each time it appears and cleans up once it is removed.
    /// </summary>
    public abstract class AppContentPage : ContentPage, IRoutablePage
    {
        public static readonly BindableProperty NavigationBarTitleProperty          = BindableProperty.Create(nameof(NavigationBarTitle),          typeof(string), typeof(AppContentPage), null);
        public static readonly BindableProperty ShowNavigationBarProperty           = BindableProperty.Create(nameof(ShowNavigationBar),           typeof(bool),   typeof(AppContentPage), true);
        public static readonly BindableProperty ShowNavigationBarMenuButtonProperty = BindableProperty.Create(nameof(ShowNavigationBarMenuButton), typeof(bool),   typeof(AppContentPage), false);
        public static readonly BindableProperty ShowNavigationBarBackButtonProperty = BindableProperty.Create(nameof(ShowNavigationBarBackButton), typeof(bool),   typeof(AppContentPage), false);
        public static readonly BindableProperty ShowMenuButtonIndicatorProperty     = BindableProperty.Create(nameof(ShowMenuButtonIndicator),     typeof(bool),   typeof(AppContentPage), false);
        public static readonly BindableProperty TitleFooterViewProperty             = BindableProperty.Create(nameof(TitleFooterView),             typeof(View),   typeof(AppContentPage), null);

        private ILazyView _lazyView;

        // Parts of the navigation bar template, null while no template is applied.
        private Grid _rootGrid;
        private View _navigationBar;
        private Label _titleLabel;
        private ContentView _titleFooter;
        private View _menuButton;
        private View _backButton;
        private View _menuButtonIndicator;
        private Layout<View> _actionItemsLayout;

        protected AppContentPage()
        {
            InitializeCommand = new Command(async () => await ExecuteInitializeCommand());

            // The page draws its own bar, so the navigation page's bar stays hidden.
            NavigationPage.SetHasNavigationBar(this, false);
            ControlTemplate = new NavigatablePageTemplate();
        }

        protected AppContentPage(string routeName, object routeParameter = null, object routeParameterData = null) : this()
        {
            RouteName = routeName;
            RouteParameter = routeParameter;
            RouteParameterData = routeParameterData;
        }

        public string RouteName { get; }

        public object RouteParameter { get; private set; }

        public object RouteParameterData { get; private set; }

        /// <summary>
        /// Set for pages opened as modal: the hardware back button does nothing.
        /// </summary>
        public bool DisablePhysicalBackButton { get; set; }

        /// <summary>
        /// Shown in the bar instead of Title when set; Title stays what tabs and menus show.
        /// </summary>
        public string NavigationBarTitle
        {
            get => (string)GetValue(NavigationBarTitleProperty);
            set => SetValue(NavigationBarTitleProperty, value);
        }

        public bool ShowNavigationBar
        {
            get => (bool)GetValue(ShowNavigationBarProperty);
            set => SetValue(ShowNavigationBarProperty, value);
        }

        public bool ShowNavigationBarMenuButton
        {
            get => (bool)GetValue(ShowNavigationBarMenuButtonProperty);
            set => SetValue(ShowNavigationBarMenuButtonProperty, value);
        }

        public bool ShowNavigationBarBackButton
        {
            get => (bool)GetValue(ShowNavigationBarBackButtonProperty);
            set => SetValue(ShowNavigationBarBackButtonProperty, value);
        }

        /// <summary>
        /// A dot on the menu button, shown only while the menu button is.
        /// </summary>
        public bool ShowMenuButtonIndicator
        {
            get => (bool)GetValue(ShowMenuButtonIndicatorProperty);
            set => SetValue(ShowMenuButtonIndicatorProperty, value);
        }

        /// <summary>
        /// A view shown under the title, such as the step indicator of a multi-step form.
        /// </summary>
        public View TitleFooterView
        {
            get => (View)GetValue(TitleFooterViewProperty);
            set => SetValue(TitleFooterViewProperty, value);
        }

        /// <summary>
        /// Glyph buttons on the right of the bar.
        /// </summary>
        public IList<MenuActionItem> MenuActionItems { get; } = new ObservableCollection<MenuActionItem>();

        protected ICommand InitializeCommand { get; }

        public virtual void UpdateRouteParameter(object routeParameter, object routeParameterData)
        {
            RouteParameter = routeParameter;
            RouteParameterData = routeParameterData;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitializeCommand.Execute(null);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the page has been removed from navigation.
            if (Parent == null)
            {
                Cleanup();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return DisablePhysicalBackButton || base.OnBackButtonPressed();
        }

        /// <summary>
        /// Loads lazy content; it runs on every appearance and the lazy view loads only once.
        /// </summary>
        protected virtual async Task ExecuteInitializeCommand()
        {
            if (Content is ILazyView lazyView)
            {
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

            BindingContext = null;

            if (_lazyView is IDisposable view)
            {
                view.Dispose();
            }

            _lazyView = null;
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _rootGrid = GetTemplateChild("rootGrid") as Grid;
            _navigationBar = GetTemplateChild("navigationBar") as View;
            _titleLabel = GetTemplateChild("titleLabel") as Label;
            _titleFooter = GetTemplateChild("titleFooter") as ContentView;
            _menuButton = GetTemplateChild("menuButton") as View;
            _backButton = GetTemplateChild("backButton") as View;
            _menuButtonIndicator = GetTemplateChild("menuButtonIndicator") as View;
            _actionItemsLayout = GetTemplateChild("actionItemsLayout") as Layout<View>;

            if (_actionItemsLayout != null)
            {
                BindableLayout.SetItemsSource(_actionItemsLayout, MenuActionItems);
            }

            UpdateNavigationBar();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TitleProperty.PropertyName
                || propertyName == NavigationBarTitleProperty.PropertyName
                || propertyName == ShowNavigationBarProperty.PropertyName
                || propertyName == ShowNavigationBarMenuButtonProperty.PropertyName
                || propertyName == ShowNavigationBarBackButtonProperty.PropertyName
                || propertyName == ShowMenuButtonIndicatorProperty.PropertyName
                || propertyName == TitleFooterViewProperty.PropertyName)
            {
                UpdateNavigationBar();
            }
        }

        private void UpdateNavigationBar()
        {
            if (_rootGrid == null)
            {
                return;
            }

            _rootGrid.RowDefinitions[0].Height = ShowNavigationBar ? 50 : 0;
            _navigationBar.IsVisible = ShowNavigationBar;
            _titleLabel.Text = NavigationBarTitle ?? Title;
            _titleFooter.Content = TitleFooterView;
            _menuButton.IsVisible = ShowNavigationBarMenuButton;
            _backButton.IsVisible = ShowNavigationBarBackButton;
            _menuButtonIndicator.IsVisible = ShowNavigationBarMenuButton && ShowMenuButtonIndicator;
        }
    }
}
