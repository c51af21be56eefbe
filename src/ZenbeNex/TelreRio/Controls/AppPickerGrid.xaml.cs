/*
 * A Xamarin.Forms picker field that hands its XAML parts to AppInputGridBase and keeps the base's
 * placeholder, clear button, validation and underline in step with the selected item. SelectedItem
 * is a two-way bindable property whose change callback refreshes clear-button visibility and
 * visual state. Picker events validate input and raise change notification. Clearing sets
 * SelectedItem to null, which runs that same callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppPickerGrid : AppInputGridBase
    {
        #region Public Properties

        /// <summary>
        /// The default binding mode is two-way, so a binding on SelectedItem writes selections back
        /// to its source.
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create(
            nameof(SelectedItem), typeof(object), typeof(AppPickerGrid), default(object),
            BindingMode.TwoWay, propertyChanged: OnSelectedItemPropertyChanged);

        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(AppPickerGrid), default, BindingMode.OneWay);

        #region AppInputGridBase

        public override VisualElement InputElement => InputView;

        public override Label PlaceholderLabelElement => PlaceholderView;

        public override Label ErrorLabelElement => ErrorView;

        public override Button ClearValueButtonElement => ClearValueButton;

        public override VisualElement ActionItemsElement => ActionItemsLayout;

        #endregion

        public AppPickerGrid()
        {
            InitializeComponent();

            // Runs after InitializeComponent so the element overrides above already return the
            // created views.
            OnComponentInitialized();
        }

        private static async void OnSelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var appPicker = bindable as AppPickerGrid;
            if (appPicker != null)
            {
                appPicker.SetupClearValueButtonVisibility();

                await appPicker.SetupVisualState(false);
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public BindingBase ItemDisplayBinding
        {
            get => InputView.ItemDisplayBinding;
            set => InputView.ItemDisplayBinding = value;
        }

        /// <summary>
        /// A selected item keeps the placeholder floated even when base.ShouldFloat is false.
        /// </summary>
        protected override bool ShouldFloat => base.ShouldFloat || SelectedItem != null;

        #endregion

        protected override void ExecuteClearValueCommand()
        {
            // Setting null fires OnSelectedItemPropertyChanged, which hides the clear button
            // before validation runs.
            SelectedItem = null;
            ValidateInput();
        }

        void InputView_SelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateInput();
            // Notifies bindings to re-read SelectedItem after the picker's index changes.
            OnPropertyChanged(SelectedItemProperty.PropertyName);
        }

        async void InputView_Focused(object sender, FocusEventArgs e)
        {
            if (SelectedItem != null)
            {
                ValidateInput();
            }

            await SetupVisualState(true);

            // Underline is 2 while focused and goes back to 1 on unfocus, set after the visual
            // state update finishes.
            UnderlineView.HeightRequest = 2;
        }

        async void InputView_Unfocused(object sender, FocusEventArgs e)
        {
            ValidateInput();

            await SetupVisualState(true);

            UnderlineView.HeightRequest = 1;
        }

        protected override void SetupClearValueButtonVisibility()
        {
            // Shown only when an item is selected and EnableClearValueButton is true.
            ClearValueButton.IsVisible = SelectedItem != null && EnableClearValueButton;
        }
    }
}
