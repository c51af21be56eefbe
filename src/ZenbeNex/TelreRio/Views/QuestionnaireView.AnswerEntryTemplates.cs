/*
 * Builds data templates that show a questionnaire item's answer as an AppEntryGrid bound to that
 * item's view model. Both templates share CreateAnswerEntry, and the available variant only adds a
 * visibility binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private static DataTemplate CreateAvailableAnswerEntryTemplate()
        {
            // The factory lambda runs for each templated item, so every item gets its own entry
            // and bindings.
            return new DataTemplate(() =>
            {
                var entry = CreateAnswerEntry();
                entry.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(QuestionnaireItemViewModel.IsAvailable)));
                return entry;
            });
        }

        private static DataTemplate CreateAnswerEntryTemplate()
        {
            return new DataTemplate(() => CreateAnswerEntry());
        }

        private static AppEntryGrid CreateAnswerEntry()
        {
            var entry = new AppEntryGrid();
            // OneTime bindings here read their source once when the binding context is set, so
            // later changes to these values are not shown.
            entry.SetBinding(Element.ClassIdProperty, new Binding(nameof(QuestionnaireItemViewModel.UniqueId), BindingMode.OneTime));
            entry.SetBinding(AppInputGridBase.ErrorMessageProperty, new Binding(nameof(QuestionnaireItemViewModel.AnswerValidationMessage)));
            // Nested string paths are resolved at runtime, so a renamed MetaDescriptor property
            // fails without a compile error.
            entry.SetBinding(AppEntryGrid.KeyboardProperty, new Binding("MetaDescriptor.Keyboard", BindingMode.OneTime));
            entry.SetBinding(AppEntryGrid.MaxLengthProperty, new Binding("MetaDescriptor.MaxLength", BindingMode.OneTime));
            entry.SetBinding(AppInputGridBase.PlaceholderProperty, new Binding(nameof(QuestionnaireItemViewModel.Placeholder), BindingMode.OneTime));
            entry.SetBinding(AppEntryGrid.TextProperty, new Binding(nameof(QuestionnaireItemViewModel.Answer)));
            // This is a fixed value rather than a binding, so every entry gets the same constant.
            entry.SetValue(AppInputGridBase.ValidationContextProperty, "Answer");
            return entry;
        }
    }
}
