/*
 * Builds the data template for password-type answers: each instance stacks a password policy view
 * above a masked entry, both tied to the item's Answer property.
 */
using ZenbeNex.TelreRio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views {	
	public sealed partial class QuestionnaireView : ContentView {
		/// <summary>
		/// The factory runs on each instantiation, so every item gets its own layout and bindings.
		/// </summary>
		internal static DataTemplate PasswordAnswerTemplate { get; } = new DataTemplate (CreatePasswordAnswerLayout);

		static object CreatePasswordAnswerLayout () {
			var layout = new StackLayout ();

			var passwordPolicy = new PasswordPolicyView ();
			// The policy view's binding context becomes the Answer value itself rather than the
			// whole item.
			passwordPolicy.SetBinding (BindableObject.BindingContextProperty, "Answer");
			layout.Children.Add (passwordPolicy);

			var entry = new AppEntryGrid ();
			entry.SetBinding (Element.ClassIdProperty, "UniqueId", BindingMode.OneTime);
			entry.SetValue (AppEntryGrid.EnableToggleIsPasswordButtonProperty, true);
			entry.SetBinding (AppInputGridBase.ErrorMessageProperty, "AnswerValidationMessage");
			entry.SetValue (AppEntryGrid.IsPasswordProperty, true);
			// OneTime bindings are read once, so later changes to these item properties do not
			// update the entry.
			entry.SetBinding (AppEntryGrid.KeyboardProperty, "MetaDescriptor.Keyboard", BindingMode.OneTime);
			entry.SetBinding (AppEntryGrid.MaxLengthProperty, "MetaDescriptor.MaxLength", BindingMode.OneTime);
			entry.SetBinding (AppInputGridBase.PlaceholderProperty, "Placeholder", BindingMode.OneTime);
			entry.SetBinding (AppEntryGrid.TextProperty, "Answer");
			// Set as the literal string "Answer", not a binding.
			entry.SetValue (AppInputGridBase.ValidationContextProperty, "Answer");
			layout.Children.Add (entry);

			return layout;
		}
	}
}
