/*
 * Builds the template for choice questions: each instance is a picker grid whose items,
 * placeholder, selected choice and error text come from the bound questionnaire item view model.
 */
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public sealed partial class QuestionnaireView : ContentView
    {
        private static DataTemplate CreateChoiceQuestionTemplate()
        {
            return new DataTemplate(() =>
            {
                var picker = new AppPickerGrid();
                // OneTime bindings, here and for Choices and Name, read their value once when the
                // context is set, so later changes to those properties are not shown.
                picker.SetBinding(Element.ClassIdProperty, new Binding(nameof(QuestionnaireItemViewModel.UniqueId), BindingMode.OneTime));
                picker.SetBinding(AppInputGridBase.ErrorMessageProperty, new Binding(nameof(QuestionnaireItemViewModel.AnswerValidationMessage)));
                // The "name" path on each choice is resolved by string at runtime, not checked at
                // compile time.
                picker.ItemDisplayBinding = new Binding("name");
                picker.SetBinding(AppPickerGrid.ItemsSourceProperty, new Binding(nameof(QuestionnaireItemViewModel.Choices), BindingMode.OneTime));
                picker.SetBinding(AppInputGridBase.PlaceholderProperty, new Binding(nameof(QuestionnaireItemViewModel.Name), BindingMode.OneTime));
                picker.SetBinding(AppPickerGrid.SelectedItemProperty, new Binding(nameof(QuestionnaireItemViewModel.SelectedChoice)));
                // This is set directly rather than bound, so every picker from this template gets
                // the same fixed validation context.
                picker.SetValue(AppInputGridBase.ValidationContextProperty, "Answer");
                return picker;
            });
        }
    }
}
