/*
 * A text entry control on top of AppInputGridBase, with bindable Text, IsPassword, Keyboard and
 * MaxLength properties and an optional button that shows or hides the password. Each change to the
 * Text value refreshes the clear button's visibility and the visual state. Focus and unfocus
 * validate the input, update the visual state and set the underline to 2 or 1 units high. The
 * constructor must call InitializeComponent before OnComponentInitialized and before it touches
 * any named XAML view. The base class reaches those views through the overridden element
 * properties.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// Touch-friendly version of the Entry control
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppEntryGrid : AppInputGridBase
    {
        /// <summary>
        /// Uses TwoWay binding by default, so a bound source gets the value back whenever Text
        /// changes on the control side.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AppEntryGrid), null, defaultBindingMode:
                BindingMode.TwoWay, propertyChanged: OnTextPropertyChanged);

        /// <summary>
        /// Called on every change to the Text value; the type check returns early for any other
        /// owner. The clear button's visibility is set synchronously, before the awaited
        /// visual-state update. So clearing the text hides the button at once. Because the method
        /// is async void, any exception from SetupVisualState is not seen by the code that set
        /// Text.
        /// </summary>
        private static async void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            //
            // Sanity check
            //
            if (!(bindable is AppEntryGrid input)) return;

            //
            // Setup clear button visibility
            //
            input.SetupClearValueButtonVisibility();

            //
            // Setup visual state
            //
            await input.SetupVisualState(false);
        }

        /// <inheritdoc />
        /// <remarks>
        /// This property is two-way by default because of bench marking with
        /// <see cref="Entry"/>. This allows non-MVVM developers to easily get
        /// the value. For MVVM developers, set the <see cref="BindingMode"/>
        /// to <see cref="BindingMode.OneWay"/>.
        /// </remarks>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static BindableProperty IsPasswordProperty =
            BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(AppEntryGrid), false,
                BindingMode.OneWay);

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public static BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(AppEntryGrid), Keyboard.Default, BindingMode.OneWay);

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }

        public static BindableProperty EnableToggleIsPasswordButtonProperty =
            BindableProperty.Create(nameof(EnableToggleIsPasswordButton), typeof(bool), typeof(AppEntryGrid), false,
                BindingMode.OneWay, propertyChanged: OnEnableToggleIsPasswordButtonPropertyChanged);

        /// <summary>
        /// The direct cast assumes the owner is always an AppEntryGrid, unlike the checked cast in
        /// the Text callback.
        /// </summary>
        private static void OnEnableToggleIsPasswordButtonPropertyChanged(BindableObject bindable, object oldValue,
            object newValue)
        {
            ((AppEntryGrid) bindable).SetupToggleIsPasswordButtonVisibility();
        }

        public bool EnableToggleIsPasswordButton
        {
            get => (bool) GetValue(EnableToggleIsPasswordButtonProperty);
            set => SetValue(EnableToggleIsPasswordButtonProperty, value);
        }

        /// <summary>
        /// Defaults to int.MaxValue, so no smaller limit applies until a value is set.
        /// </summary>
        public static BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(AppEntryGrid), int.MaxValue, BindingMode.OneWay);

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set => SetValue(MaxLengthProperty, value);
        }

        /// <summary>
        /// Makes the placeholder float once there is any text, not only when the base condition
        /// holds. For example, a single space floats it, because IsNullOrEmpty does not trim
        /// whitespace, while null or "" leaves the choice to the base.
        /// </summary>
        protected override bool ShouldFloat => base.ShouldFloat || !string.IsNullOrEmpty(Text);

        protected override void ExecuteClearValueCommand()
        {
            // Setting null raises the Text callback. That hides the clear button and refreshes the
            // visual state, and ShouldFloat then depends only on the base.
            Text = null;
        }

        public Command ToggleIsPasswordCommand { get; }

        private void ExecuteToggleIsPasswordCommand()
        {
            // Flips the value through SetValue, so anything bound to IsPassword sees each toggle.
            IsPassword = !IsPassword;
        }

        public AppEntryGrid()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the named views exist. The toggle button's
            // BindingContext is then set to this control, so its bindings resolve against
            // ToggleIsPasswordCommand. Visibility is set here once because the property callback
            // does not fire while EnableToggleIsPasswordButton keeps its default of false.
            OnComponentInitialized();

            //
            // Setup commands
            //
            ToggleIsPasswordCommand = new Command(ExecuteToggleIsPasswordCommand);

            //
            // Update bindings
            //
            ToggleIsPasswordButton.BindingContext = this;

            //
            // Hide button if not required
            //
            SetupToggleIsPasswordButtonVisibility();
        }

        /// <summary>
        /// The base class uses these overrides to work with the views declared in XAML.
        /// </summary>
        public override VisualElement InputElement => InputView;

        public override Label PlaceholderLabelElement => PlaceholderView;

        public override Label ErrorLabelElement => ErrorView;

        public override Button ClearValueButtonElement => ClearValueButton;

        public override VisualElement ActionItemsElement => ActionItemsLayout;

        /// <summary>
        /// Validates on every text change, then raises PropertyChanged for Text so listeners are
        /// told even though no value was set here.
        /// </summary>
        private void InputView_TextChanged(object sender, TextChangedEventArgs e)
        {
            //
            // Validate the input
            //
            ValidateInput();
            
            //
            // Notify that the text changed
            //
            OnPropertyChanged(TextProperty.PropertyName);
        }

        /// <summary>
        /// On focus, input is validated only when Text has non-whitespace content, so an empty
        /// field is not checked just by being entered.
        /// </summary>
        private async void InputView_Focused(object sender, FocusEventArgs e)
        {
            //
            // Validate the input
            //
            if (!string.IsNullOrWhiteSpace(Text))
            {
                ValidateInput();
            }

            //
            // Setup visual state
            //
            await SetupVisualState(true);

            //
            // Setup underline
            //
            UnderlineView.HeightRequest = 2;
        }

        /// <summary>
        /// On unfocus, input is always validated, including empty or whitespace Text, and the
        /// underline returns to a height of 1.
        /// </summary>
        private async void InputView_Unfocused(object sender, FocusEventArgs e)
        {
            //
            // Validate the input
            //
            ValidateInput();

            //
            // Setup visual state
            //
            await SetupVisualState(true);

            //
            // Setup underline
            //
            UnderlineView.HeightRequest = 1;
        }

        /// <summary>
        /// For example, Text "a" with EnableClearValueButton true shows the button, while null or
        /// "" always hides it.
        /// </summary>
        protected override void SetupClearValueButtonVisibility()
        {
            //
            // Show if required
            //
            ClearValueButton.IsVisible = !string.IsNullOrEmpty(Text) && EnableClearValueButton;
        }

        /// <summary>
        /// This depends only on EnableToggleIsPasswordButton, not on the current value of
        /// IsPassword.
        /// </summary>
        private void SetupToggleIsPasswordButtonVisibility()
        {
            //
            // Show if required
            //
            ToggleIsPasswordButton.IsVisible = EnableToggleIsPasswordButton;
        }
    }
}
