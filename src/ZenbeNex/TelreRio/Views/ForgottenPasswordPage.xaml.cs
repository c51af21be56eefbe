/*
 * Scrolls the page to a view when its page model reports a new FirstErrorUniqueId, finding that
 * view by matching the value against element ClassIds.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Extensions;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
	public sealed partial class ForgottenPasswordPage : AppContentPage
	{
		ViewModels.ForgottenPasswordPageModel _forgottenPasswordPageModel;

		public ForgottenPasswordPage() : base("forgottenpassword")
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Detach from the previous model first, so a replaced binding context doesn't keep
			// calling this handler.
			if (_forgottenPasswordPageModel != null)
				_forgottenPasswordPageModel.PropertyChanged -= ForgottenPasswordPageModel_PropertyChanged;

			if (BindingContext is ViewModels.ForgottenPasswordPageModel pageModel)
			{
				_forgottenPasswordPageModel = pageModel;
				_forgottenPasswordPageModel.PropertyChanged += ForgottenPasswordPageModel_PropertyChanged;
			}
		}

		void ForgottenPasswordPageModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(_forgottenPasswordPageModel.FirstErrorUniqueId))
			{
				// Does nothing if no element has that ClassId or the match isn't a VisualElement.
				if (this.FindElementByClassId(_forgottenPasswordPageModel.FirstErrorUniqueId) is VisualElement targetView)
					targetView.ScrollIntoView(duration: 250);
			}
		}
	}
}
