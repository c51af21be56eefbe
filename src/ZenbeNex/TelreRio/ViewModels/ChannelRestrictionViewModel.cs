/*
 * Bindable on/off state for a channel and topic pair; only IsActive raises change notifications,
 * and the two ids are plain properties.
 */
namespace ZenbeNex.TelreRio.ViewModels
{
	public class ChannelRestrictionViewModel : BaseViewModel
	{
		#region  Fields

		private bool _isActive;
		#endregion

		#region Properties

		public int ChannelId { get; set; }

		public int TopicId { get; set; }

		public bool IsActive
		{
			get => _isActive;
			set => SetProperty(ref _isActive, value);
		}

		#endregion Properties
	}
}
