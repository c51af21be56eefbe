/*
 * Builds the row template that shows a date question as a date picker, bound to the question's
 * answer, validation message, date limits and placeholder. It finds the string-to-date converter
 * it needs by searching resources up the visual tree, then in the application.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private DataTemplate CreateDateQuestionTemplate()
        {
            // The factory runs once per row created, so each row gets its own picker and bindings.
            return new DataTemplate(() =>
            {
                var datePicker = new AppDatePickerGrid();
                datePicker.SetBinding(Element.ClassIdProperty, new Binding("UniqueId", BindingMode.OneTime));
                // The converter lookup runs each time a row is built, starting from this view's
                // place in the tree at that moment.
                datePicker.SetBinding(AppDatePickerGrid.DateProperty, new Binding("Answer", converter: FindValueConverter("StringToDateTime")));
                datePicker.SetBinding(AppInputGridBase.ErrorMessageProperty, new Binding("AnswerValidationMessage"));
                datePicker.SetBinding(AppDatePickerGrid.MaximumDateProperty, new Binding("MetaDescriptor.MaxDate", BindingMode.OneTime));
                datePicker.SetBinding(AppDatePickerGrid.MinimumDateProperty, new Binding("MetaDescriptor.MinDate", BindingMode.OneTime));
                datePicker.SetBinding(AppInputGridBase.PlaceholderProperty, new Binding("Placeholder", BindingMode.OneTime));
                datePicker.SetValue(AppInputGridBase.ValidationContextProperty, "Answer");
                return datePicker;
            });
        }

        private IValueConverter FindValueConverter(string key)
        {
            Element element = this;
            while (element != null)
            {
                // The nearest element whose resources hold the key wins. If that value is not a
                // converter, the cast returns null rather than searching further up.
                if (element is VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out var value))
                {
                    return value as IValueConverter;
                }
                element = element.Parent;
            }

            // Application resources are checked only after every ancestor has missed.
            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as IValueConverter;
            }

            return null;
        }
    }
}
