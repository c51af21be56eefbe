/*
 * Builds in code the visual tree for one checkbox question in a questionnaire. The tree is a
 * two-row, two-column Grid: a checkbox and an HTML question label share the first row, and a
 * validation message spans both columns of the second. Each control binds to the item's UniqueId,
 * Answer, IsReadOnly, Name and AnswerValidationMessage. Converters, sizes and styles come from
 * FindResource, which looks in the owning view's resources before the application's. root must be
 * set before LoadDataTemplate runs, because the label's Navigating handler is taken from it.
 */
using System;
using ZenbeNex.TelreRio.Behaviors;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private sealed partial class CheckBoxItemTemplate
        {
            /// <summary>
            /// Owning view: its resources are searched first, and it handles link navigation from
            /// the question text.
            /// </summary>
            internal QuestionnaireView root;

            internal object LoadDataTemplate()
            {
                // On iOS the grid gets a negative left margin of 10; other platforms get none.
                var grid = new Grid
                {
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(-10, 0, 0, 0) : new Thickness(0),
                    ColumnSpacing = 0d,
                    RowSpacing = 0d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var answerCheckBox = new CheckBox();
                // Bound OneTime, so a later change to UniqueId does not update ClassId.
                answerCheckBox.SetBinding(Element.ClassIdProperty, new Binding("UniqueId", BindingMode.OneTime));
                answerCheckBox.SetBinding(CheckBox.IsCheckedProperty,
                    new Binding("Answer", converter: (IValueConverter)FindResource("StringToBoolean")));
                // The checkbox stays enabled only while IsReadOnly is false, after the
                // InvertedBoolean converter flips it.
                answerCheckBox.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("IsReadOnly", converter: (IValueConverter)FindResource("InvertedBoolean")));
                answerCheckBox.VerticalOptions = LayoutOptions.Start;
                var validationBehavior = new ValidateableElementBehavior();
                // The behavior is told to validate the Answer property.
                validationBehavior.SetValue(ValidateableElementBehavior.ValidationContextProperty, "Answer");
                answerCheckBox.Behaviors.Add(validationBehavior);
                grid.Children.Add(answerCheckBox);

                var questionLabel = new HtmlLabel();
                Grid.SetColumn(questionLabel, 1);
                questionLabel.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, -15) : new Thickness(0);
                questionLabel.FontSize = (double)FindResource("SmallerTextSize");
                questionLabel.Navigating += root.HtmlLabel_Navigating;
                // Bound OneTime, so the question text is read once, when the template is built.
                questionLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.OneTime));
                questionLabel.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(questionLabel);

                var validationLabel = new Label();
                Grid.SetRow(validationLabel, 1);
                Grid.SetColumnSpan(validationLabel, 2);
                // AnswerValidationMessage passes through the StringIsNotNullOrEmpty converter to
                // drive visibility.
                validationLabel.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("AnswerValidationMessage", converter: (IValueConverter)FindResource("StringIsNotNullOrEmpty")));
                validationLabel.Style = (Style)FindResource("InputErrorLabel");
                validationLabel.SetBinding(Label.TextProperty, new Binding("AnswerValidationMessage"));
                grid.Children.Add(validationLabel);

                return grid;
            }

            /// <summary>
            /// An entry in the view's resources overrides an application entry with the same key. A
            /// key found in neither throws InvalidOperationException, so a missing key fails while
            /// the template is being built.
            /// </summary>
            private object FindResource(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }

                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }

                throw new InvalidOperationException($"StaticResource not found for key {key}");
            }
        }
    }
}
