/*
 * Triggers view-model validation for a form element as the user interacts with it. It validates on
 * unfocus, and on focus only when the element already holds a value. It also validates whenever
 * the text, selected item, date or checked state changes. It calls Validate with
 * ValidationContext, but only when the element's binding context implements IValidatableViewModel.
 */
using System.ComponentModel;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Behaviors
{
    public class ValidateableElementBehavior : BindableObjectBehaviorBase<VisualElement>
    {
        public ValidateableElementBehavior() { }

        /// <summary>
        /// Set in XAML to name what the view model should validate for this element.
        /// </summary>
        public static readonly BindableProperty ValidationContextProperty = BindableProperty.Create(nameof(ValidationContext), typeof(string), typeof(ValidateableElementBehavior));

        public string ValidationContext
        {
            get => (string)GetValue(ValidationContextProperty);
            set => SetValue(ValidationContextProperty, value);
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);

            // AssociatedObject is usable here only because base.OnAttachedTo runs first:
            // Behavior<T> passes on to the generic OnAttachedTo, which sets it.
            AssociatedObject.Focused += AssociatedObject_Focused; ;
            AssociatedObject.Unfocused += AssociatedObject_Unfocused;
            AssociatedObject.PropertyChanged += AssociatedObject_PropertyChanged;
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            // Handlers are removed before the base call, because the base clears AssociatedObject
            // and unsubscribing afterwards would hit null.
            AssociatedObject.Focused -= AssociatedObject_Focused; ;
            AssociatedObject.Unfocused -= AssociatedObject_Unfocused;
            AssociatedObject.PropertyChanged -= AssociatedObject_PropertyChanged;

            base.OnDetachingFrom(bindable);
        }

        private void AssociatedObject_Focused(object sender, FocusEventArgs e)
        {
            // Focusing an empty field doesn't validate, so no errors show before the user has
            // typed or picked anything.
            if (AssociatedObject is AppEntryGrid appEntryGrid && !string.IsNullOrWhiteSpace(appEntryGrid.Text))
            {
                UpdateValidationState();
                return;
            }

            if (AssociatedObject is AppPickerGrid appPickerGrid && appPickerGrid.SelectedItem != null)
            {
                UpdateValidationState();
                return;
            }

            if (AssociatedObject is AppDatePickerGrid appDatePickerGrid && appDatePickerGrid.Date != null)
            {
                UpdateValidationState();
                return;
            }
        }

        private void AssociatedObject_Unfocused(object sender, FocusEventArgs e)
        {
            UpdateValidationState();
        }

        private void AssociatedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to any other property, such as layout or visibility, doesn't trigger
            // validation.
            if (e.PropertyName == AppEntryGrid.TextProperty.PropertyName ||
                e.PropertyName == AppPickerGrid.SelectedItemProperty.PropertyName ||
                e.PropertyName == AppDatePickerGrid.DateProperty.PropertyName ||
                e.PropertyName == CheckBox.IsCheckedProperty.PropertyName)
            {
                UpdateValidationState();
            }
        }

        private void UpdateValidationState()
        {
            // Without a validatable view model, this does nothing.
            if (AssociatedObject.BindingContext is IValidatableViewModel validatableVM)
            {
                validatableVM.Validate(ValidationContext);
            }
        }
    }
}
