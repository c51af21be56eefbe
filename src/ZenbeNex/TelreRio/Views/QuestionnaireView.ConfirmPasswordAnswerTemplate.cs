/*
 * Builds the data template for a questionnaire answer typed as a masked confirmation password.
 * Each templated item gets a new AppEntryGrid whose bindings resolve against that item's binding
 * context, with identity and input settings read once and the answer and its error message kept
 * bound.
 */
namespace ZenbeNex.TelreRio.Views
{
    using ZenbeNex.TelreRio.Behaviors;
    using ZenbeNex.TelreRio.Controls;
    using ZenbeNex.TelreRio.Helpers;
    using ZenbeNex.TelreRio.ViewModels;

    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    using Device = Xamarin.Forms.Device;

    public sealed partial class QuestionnaireView : ContentView
    {
        private static DataTemplate CreateConfirmPasswordAnswerTemplate()
        {
            // The factory runs once per templated item, so no entry is shared between items.
            return new DataTemplate(() =>
            {
                var entry = new AppEntryGrid();

                entry.SetBinding(Element.ClassIdProperty, new Binding("UniqueId", BindingMode.OneTime));
                // Starts masked, with a button that lets the user toggle the masking.
                entry.SetValue(AppEntryGrid.EnableToggleIsPasswordButtonProperty, true);
                entry.SetBinding(AppInputGridBase.ErrorMessageProperty, new Binding("AnswerValidationMessage"));
                entry.SetValue(AppEntryGrid.IsPasswordProperty, true);
                entry.SetBinding(AppEntryGrid.KeyboardProperty, new Binding("MetaDescriptor.Keyboard", BindingMode.OneTime));
                entry.SetBinding(AppEntryGrid.MaxLengthProperty, new Binding("MetaDescriptor.MaxLength", BindingMode.OneTime));
                entry.SetBinding(AppInputGridBase.PlaceholderProperty, new Binding("Placeholder", BindingMode.OneTime));
                // Answer and AnswerValidationMessage are not OneTime, so they keep following later
                // changes.
                entry.SetBinding(AppEntryGrid.TextProperty, new Binding("Answer"));
                // A fixed string that matches the Answer property name bound above, not a binding.
                entry.SetValue(AppInputGridBase.ValidationContextProperty, "Answer");

                return entry;
            });
        }
    }
}
