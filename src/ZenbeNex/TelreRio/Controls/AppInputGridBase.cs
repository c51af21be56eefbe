/*
 * Provides the shared behaviour of input controls built on a Grid, where a placeholder label
 * floats above the input while it is focused or shows an error. Subclasses supply the concrete
 * input, labels, clear button and action area through the abstract element properties, and call
 * OnComponentInitialized once they exist. Changing ErrorMessage, or a subclass calling
 * SetupVisualState, moves the placeholder label between its resting and raised positions. It then
 * selects a VisualStateManager state. ValidateInput passes ValidationContext to a view model that
 * implements IValidatableViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Controls
{
    public abstract class AppInputGridBase : Grid
    {
        public static BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(AppInputGridBase));
        public static BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(AppInputGridBase));
        public static BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(AppInputGridBase));

        /// <summary>
        /// A change of error message re-runs SetupVisualState without animation, so the label
        /// position and visual state switch at once to reflect the new error.
        /// </summary>
        public static BindableProperty ErrorMessageProperty = BindableProperty.Create("ErrorMessage", typeof(string), typeof(AppInputGridBase), null, BindingMode.OneWay, null, OnErrorMessagePropertyChanged);
        public static readonly BindableProperty ValidationContextProperty =
            BindableProperty.Create("ValidationContext", typeof(string), typeof(AppInputGridBase));

        public static readonly BindableProperty ActionItemsProperty =
            BindableProperty.Create("ActionItems", typeof(ObservableCollection<MenuActionItem>), typeof(AppInputGridBase), new ObservableCollection<MenuActionItem>());

        public static BindableProperty EnableClearValueButtonProperty = BindableProperty.Create("EnableClearValueButton", typeof(bool), typeof(AppInputGridBase), true, propertyChanged: OnEnableClearValueButtonPropertyChanged);
        private const uint TRANSITION_LENGTH = 100;


        /// <summary>
        /// True while the placeholder label sits in its raised position; both transition methods
        /// return early when it already matches, and it is updated only after the move has
        /// finished.
        /// </summary>
        private bool _isFloating = false;

        public AppInputGridBase()
        {
            // The property's default collection is a single instance shared by every control, so
            // each instance gets its own collection here instead.
            ActionItems = new ObservableCollection<MenuActionItem>();
            ClearValueCommand = new Command(ExecuteClearValueCommand);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        static async void OnErrorMessagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AppInputGridBase control = (AppInputGridBase)bindable;
            await control.SetupVisualState(false);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public string ValidationContext
        {
            get => (string)GetValue(ValidationContextProperty);
            set => SetValue(ValidationContextProperty, value);
        }

        public ObservableCollection<MenuActionItem> ActionItems
        {
            get => (ObservableCollection<MenuActionItem>)GetValue(ActionItemsProperty);
            set => SetValue(ActionItemsProperty, value);
        }

        static void OnEnableClearValueButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AppInputGridBase control = (AppInputGridBase)bindable;
            control.SetupClearValueButtonVisibility();
        }

        public bool EnableClearValueButton
        {
            get => (bool)GetValue(EnableClearValueButtonProperty);
            set => SetValue(EnableClearValueButtonProperty, value);
        }

        /// <summary>
        /// The label floats while the input has focus or an error is shown; subclasses can override
        /// this to add their own conditions.
        /// </summary>
        protected virtual bool ShouldFloat => InputElement.IsFocused || !string.IsNullOrEmpty(ErrorMessage);

        public Command ClearValueCommand { get; }

        public abstract VisualElement InputElement { get; }
        public abstract Label PlaceholderLabelElement { get; }
        public abstract Label ErrorLabelElement { get; }
        public abstract Button ClearValueButtonElement { get; }
        public abstract VisualElement ActionItemsElement { get; }

        /// <summary>
        /// Pointing each element's BindingContext at this control lets bindings declared on those
        /// elements read this control's properties, so subclasses must call this after all five
        /// elements are created.
        /// </summary>
        protected void OnComponentInitialized()
        {
            InputElement.BindingContext = this;
            PlaceholderLabelElement.BindingContext = this;
            ErrorLabelElement.BindingContext = this;
            ClearValueButtonElement.BindingContext = this;
            ActionItemsElement.BindingContext = this;
            SetupClearValueButtonVisibility();
        }

        protected abstract void ExecuteClearValueCommand();
        protected abstract void SetupClearValueButtonVisibility();

        async Task GoToFloatingState(bool animated = true)
        {
            if (_isFloating)
                return;

            // The raised offset is derived from the font size: with FontSize 14 the target size is
            // 19.6, so the label moves up by 19.6 units.
            double targetFontSizeMultiplier = 1.4;
            var targetFontSize = FontSize * targetFontSizeMultiplier;
            var targetYTranslation = -targetFontSize;

            if (animated)
            {
                await Task.WhenAll(
                    PlaceholderLabelElement.TranslateTo(0, targetYTranslation, TRANSITION_LENGTH)
                    );

                _isFloating = true;
            }
            else
            {
                PlaceholderLabelElement.TranslationY = targetYTranslation;
                _isFloating = true;
            }
        }

        async Task GoToPlaceholderState(bool animated = true)
        {
            if (!_isFloating)
                return;

            var targetYTranslation = 0;

            if (animated)
            {
                await Task.WhenAll(
                    PlaceholderLabelElement.TranslateTo(0, targetYTranslation, TRANSITION_LENGTH)
                    );

                _isFloating = false;
            }
            else
            {
                PlaceholderLabelElement.TranslationY = targetYTranslation;
                _isFloating = false;
            }
        }

        /// <summary>
        /// Animates the placeholder label's font size from its current value to the target, and
        /// returns a task that completes when the animation's finished callback runs.
        /// </summary>
        Task TransitionPlaceholderFontSizeTo(double targetFontSize)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            var startFontSize = PlaceholderLabelElement.FontSize;
            uint rate = 5;
            var easing = Easing.Linear;

            // The animation is named "invis" on the label, steps every 5 ms over TRANSITION_LENGTH
            // (100 ms), and completes the task with the cancelled flag passed to the finished
            // callback.
            PlaceholderLabelElement.Animate("invis", (input) => PlaceholderLabelElement.FontSize = input, startFontSize, targetFontSize, rate, TRANSITION_LENGTH, easing, (v, c) => tcs.SetResult(c));
            return tcs.Task;
        }

        /// <summary>
        /// The label position is settled first, and then one visual state is chosen. Disabled
        /// outranks Invalid, which outranks Focused, which outranks Normal.
        /// </summary>
        protected async Task SetupVisualState(bool animated = true)
        {
            if (ShouldFloat)
            {
                await GoToFloatingState(animated);
            }
            else
            {
                await GoToPlaceholderState(animated);
            }

            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled");
            }
            else
            {
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    VisualStateManager.GoToState(this, "Invalid");
                }
                else if (InputElement.IsFocused)
                {
                    VisualStateManager.GoToState(this, "Focused");
                }
                else
                {
                    VisualStateManager.GoToState(this, "Normal");
                }
            }


        }

        /// <summary>
        /// Validation runs only when the binding context implements IValidatableViewModel and
        /// ValidationContext is non-empty; that string is passed to Validate unchanged.
        /// </summary>
        protected void ValidateInput()
        {
            //Grab the bound ViewModel
            if (BindingContext is IValidatableViewModel bindingContext)
            {
                if (!string.IsNullOrEmpty(ValidationContext))
                    bindingContext.Validate(ValidationContext);
            }
        }
    }
}
