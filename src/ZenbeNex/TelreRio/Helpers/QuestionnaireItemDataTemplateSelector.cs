/*
 * Maps each questionnaire item to a template by its ControlType string, folding several control
 * types onto shared layouts. Non-questionnaire items, a null ControlType and any unlisted value
 * get Unknown.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class QuestionnaireItemDataTemplateSelector
        : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate Section { get; set; }
        public DataTemplate Text { get; set; }
        public DataTemplate Image { get; set; }
        public DataTemplate TextBox { get; set; }
        public DataTemplate TextArea { get; set; }
        public DataTemplate Password { get; set; }
        public DataTemplate CheckBox { get; set; }
        public DataTemplate DatePicker { get; set; }
        public DataTemplate Dropdown { get; set; }
        public DataTemplate RatingBar { get; set; }
        public DataTemplate ConfirmPassword { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var itemViewModel = item as QuestionnaireItemViewModel;
            if (itemViewModel == null)
                return Unknown;

            // Matching is exact and case-sensitive: "textbox" or "TEXTBOX " would fall to Unknown.
            switch (itemViewModel?.ControlType)
            {
                // All three kinds of section marker share one template.
                case "SECTION":
                case "SECTION-BEGIN":
                case "SECTION-END":
                    return Section;
                case "TEXT":
                    return Text;
                case "IMAGE":
                    return Image;
                // All text input variants, TEXTAREA included, render with the TextBox template
                // rather than TextArea.
                case "TEXTBOX":
                case "TEXTBOX-EMAIL":
                case "TEXTBOX-NUMBER":
                case "TEXTBOX-PHONE":
                case "TEXTAREA":
                    return TextBox;
                case "PASSWORD":
                    return Password;
                // PASSWORD_CONFIRM uses an underscore, unlike the hyphenated codes, and must be
                // matched exactly.
                case "PASSWORD_CONFIRM":
                    return ConfirmPassword;
                // Boolean-style inputs, including POP-UP and the inverted checkbox, share the
                // CheckBox template.
                case "CHECKBOX":
                case "INVERTEDCHECKBOX":
                case "POP-UP":
                    return CheckBox;
                case "DATEPICKER":
                    return DatePicker;
                // Single-choice lists share the Dropdown template.
                case "DROPDOWN":
                case "RADIOBUTTONLIST":
                    return Dropdown;
                case "RATINGBAR":
                    return RatingBar;
                default:
                    return Unknown;
            }
        }
    }
}
