/*
 * Builds the questionnaire section template, whose stack of rows takes its template selector from
 * a resource lookup that walks from this view up through its parents and then to application
 * resources.
 */
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	public sealed partial class QuestionnaireView : ContentView
	{
		// Template for a section of questionnaire items: a grid holding a vertical
		// list whose rows are chosen by the shared "ItemTemplateSelector" resource.
		private DataTemplate CreateChromelessSectionTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid();
				var stack = new StackLayout
				{
					Spacing = 15d
				};

				// The lookup runs each time the template creates content, not when the template is
				// built; a missing key or a non-selector value leaves the selector null.
				BindableLayout.SetItemTemplateSelector(stack, FindResource("ItemTemplateSelector") as DataTemplateSelector);
				stack.SetBinding(BindableLayout.ItemsSourceProperty, nameof(QuestionnaireItemsSectionViewModel.Items));

				grid.Children.Add(stack);
				return grid;
			});
		}

		private object FindResource(string key)
		{
			Element element = this;
			while (element != null)
			{
				// The nearest element wins, so this view's resources shadow its ancestors', which
				// shadow the application's.
				if (element is VisualElement visual
					&& visual.Resources != null
					&& visual.Resources.TryGetValue(key, out var value))
				{
					return value;
				}
				element = element.Parent;
			}

			if (Application.Current?.Resources != null
				&& Application.Current.Resources.TryGetValue(key, out var appValue))
			{
				return appValue;
			}

			// Null when no dictionary along the way holds the key.
			return null;
		}
	}
}
