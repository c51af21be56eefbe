/*
 * Builds the data template for a rating question: a two-row grid with the question name and a
 * rating control on top, and a validation message spanning both columns below. All controls bind
 * to the item's view model.
 */
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void
#pragma warning disable CS0618 // Type or member is obsolete
using System;
using System.Threading.Tasks;
using MiriRo.ServiceClients.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        private DataTemplate CreateRatingQuestionTemplate()
        {
            // The factory lambda runs once for each rendered item, so every row gets its own grid
            // and controls, and resources are looked up again each time.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnSpacing = 10d,
                    RowSpacing = 0d
                };
                // Row 0 holds the name and the rating control, and row 1 holds the error label.
                // The star column gives the name whatever width the auto-sized rating column
                // leaves.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    FontSize = (double)FindStaticResource("SmallerTextSize"),
                    VerticalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // A OneTime binding reads Name only when the binding context is set, so later
                // changes to Name are not shown.
                nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(QuestionnaireItemViewModel.Name), BindingMode.OneTime));
                grid.Children.Add(nameLabel);

                var ratingLabel = new RatingLabel
                {
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(ratingLabel, 1);
                ratingLabel.SetBinding(Element.ClassIdProperty, new Binding(nameof(QuestionnaireItemViewModel.UniqueId), BindingMode.OneTime));
                ratingLabel.SetBinding(RatingLabel.ItemsSourceProperty, new Binding(nameof(QuestionnaireItemViewModel.Choices), BindingMode.OneTime));
                // No mode is given here, so the default binding mode of
                // RatingLabel.SelectedItemProperty applies.
                ratingLabel.SetBinding(RatingLabel.SelectedItemProperty, new Binding(nameof(QuestionnaireItemViewModel.SelectedChoice)));
                grid.Children.Add(ratingLabel);

                var errorLabel = new Label
                {
                    Style = (Style)FindStaticResource("InputErrorLabel")
                };
                Grid.SetRow(errorLabel, 1);
                Grid.SetColumnSpan(errorLabel, 2);
                // Visibility follows AnswerValidationMessage through the StringIsNotNullOrEmpty
                // converter resource. Row 0 has zero row spacing, and row 1 is auto-sized, so a
                // hidden label adds no height.
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(QuestionnaireItemViewModel.AnswerValidationMessage), converter: (IValueConverter)FindStaticResource("StringIsNotNullOrEmpty")));
                errorLabel.SetBinding(Label.TextProperty, new Binding(nameof(QuestionnaireItemViewModel.AnswerValidationMessage)));
                grid.Children.Add(errorLabel);

                return grid;
            });
        }
    }
}
