/*
 * Bindable message text and StatusStates value; both setters go through SetProperty so bound views
 * receive changes.
 */
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
	public class NotificationViewModel : BaseViewModel
	{
		private string _message;
		public string Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}


		private StatusStates _status;
		public StatusStates Status
		{
			get => _status;
			set => SetProperty(ref _status, value);
		}
	}
}
