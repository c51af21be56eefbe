/*
 * Date input control on AppInputGridBase that exposes a nullable two-way Date with minimum and
 * maximum bounds, and gives the base class its XAML parts through overrides. Each Date change
 * refreshes the clear button and calls SetupVisualState(false). Focus and unfocus validate, call
 * SetupVisualState(true) and set the underline thickness.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using System;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Controls
{
    public partial class AppDatePickerGrid : AppInputGridBase
	{
        /// <summary>
        /// Null means no date is chosen; two-way binding sends picked dates back to the source, and
        /// OnDatePropertyChanged runs on every change.
        /// </summary>
        public static BindableProperty DateProperty =
                BindableProperty.Create("Date", typeof(DateTime?), typeof(AppDatePickerGrid), null, BindingMode.TwoWay, null, OnDatePropertyChanged);

        /// <summary>
        /// Defaults give a range of 1900-01-01 to 2100-12-31 unless bound otherwise.
        /// </summary>
        public static BindableProperty MinimumDateProperty =
                BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(AppDatePickerGrid), new DateTime(1900, 1, 1), BindingMode.OneWay);

        public static BindableProperty MaximumDateProperty =
                BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(AppDatePickerGrid), new DateTime(2100, 12, 31), BindingMode.OneWay);
        public AppDatePickerGrid()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the element overrides below return views
            // that InitializeComponent creates.
            OnComponentInitialized();
        }

        public override VisualElement InputElement { get { return this.InputView; } }
        public override Label PlaceholderLabelElement { get { return this.PlaceholderView; } }
        public override Label ErrorLabelElement { get { return this.ErrorView; } }
        public override Button ClearValueButtonElement { get { return this.ClearValueButton; } }
        public override VisualElement ActionItemsElement { get { return this.ActionItemsLayout; } }

        private static async void OnDatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The cast guards against the callback firing for some other bindable type.
            var instance = bindable as AppDatePickerGrid;

            if (instance == null)
                return;

            instance.SetupClearValueButtonVisibility();
            await instance.SetupVisualState(false);
        }

        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DateTime MinimumDate
        {
            get => (DateTime)GetValue(MinimumDateProperty);
            set => SetValue(MinimumDateProperty, value);
        }

        public DateTime MaximumDate
        {
            get => (DateTime)GetValue(MaximumDateProperty);
            set => SetValue(MaximumDateProperty, value);
        }

        /// <summary>
        /// Keeps the label floated whenever a date is set, even while unfocused.
        /// </summary>
        protected override bool ShouldFloat { get => base.ShouldFloat || this.Date.HasValue; }

        protected override void ExecuteClearValueCommand()
        {
            this.Date = null;

            this.ValidateInput();
        }

        private async void InputView_Focused(object sender, FocusEventArgs e)
        {
            // Focusing an empty field skips validation, so no error shows before the user picks a
            // date.
            if (this.Date.HasValue)
                this.ValidateInput();

            await this.SetupVisualState(true);

            // Thicker underline marks focus; unfocus restores it to 1.
            this.UnderlineView.HeightRequest = 2;
        }

        private async void InputView_Unfocused(object sender, FocusEventArgs e)
        {
            // Unlike focus, unfocus always validates, so a field left empty is checked here.
            this.ValidateInput();
            await this.SetupVisualState(true);

            this.UnderlineView.HeightRequest = 1;
        }

        protected override void SetupClearValueButtonVisibility()
        {
            // Shown only when a date exists and the clear feature is enabled.
            this.ClearValueButton.IsVisible = this.Date.HasValue && this.EnableClearValueButton;
        }
    }
}
