/*
 * Shows which password-policy rules a password meets, taking the password from the view's binding
 * context rather than from a bindable property. Each time the binding context changes, four checks
 * run against the cached policy. Each result goes into a flag property that raises a change
 * notification, so XAML bindings can follow it.
 */
using Xamarin.Forms;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Views
{
	public partial class PasswordPolicyView : ContentView
	{
		/// <summary>
		/// Cached from PasswordPolicy.Instance when the view is constructed.
		/// </summary>
		private readonly PasswordPolicy _passwordPolicy = PasswordPolicy.Instance;

		public PasswordPolicyView()
		{
			InitializeComponent();
		}

		bool _passedMinLength;
		public bool PassedMinLength
		{
			get => _passedMinLength; 
			// Protected, so only this view or a subclass updates the flag, and bindings can only
			// read it.
			protected set
			{
				// Returning early when the value is unchanged means a recheck with the same
				// outcome raises no PropertyChanged event.
				if (_passedMinLength == value)
					return;

				_passedMinLength = value;

#pragma warning disable CA1045 // Do not pass types by reference
				OnPropertyChanged(nameof(PassedMinLength));
#pragma warning restore CA1045 // Do not pass types by reference
			}
		}

		bool _passedMinLettersUpper;
		public bool PassedMinLettersUpper
		{
			get => _passedMinLettersUpper;
			protected set
			{
				if (_passedMinLettersUpper == value)
					return;

				_passedMinLettersUpper = value;

#pragma warning disable CA1045 // Do not pass types by reference
				OnPropertyChanged(nameof(PassedMinLettersUpper));
#pragma warning restore CA1045 // Do not pass types by reference
			}
		}

		bool _passedMinLettersLower;
		public bool PassedMinLettersLower
		{
			get => _passedMinLettersLower;
			protected set
			{
				if (_passedMinLettersLower == value)
					return;

				_passedMinLettersLower = value;

#pragma warning disable CA1045 // Do not pass types by reference
				OnPropertyChanged(nameof(PassedMinLettersLower));
#pragma warning restore CA1045 // Do not pass types by reference
			}
		}

		bool _passedMinNumbers;
		public bool PassedMinNumbers
		{
			get => _passedMinNumbers;
			protected set
			{
				if (_passedMinNumbers == value)
					return;

				_passedMinNumbers = value;

#pragma warning disable CA1045 // Do not pass types by reference
				OnPropertyChanged(nameof(PassedMinNumbers));
#pragma warning restore CA1045 // Do not pass types by reference
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// A null or non-string context is checked as an empty password rather than as null.
			string password = BindingContext as string ?? string.Empty;

			PassedMinLength = _passwordPolicy.ValidateMinLength(password);
			PassedMinLettersUpper = _passwordPolicy.ValidateMinLettersUpper(password);
			PassedMinLettersLower = _passwordPolicy.ValidateMinLettersLower(password);
			PassedMinNumbers = _passwordPolicy.ValidateMinNumbers(password);
		}
	}
}
