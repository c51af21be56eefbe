/*
 * Groups the per-channel restriction items shown under one topic; the list is created once and
 * only mutated afterwards.
 */
using System.Collections.ObjectModel;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ChannelRestrictionTopicViewModel : BaseViewModel
    {
        public ObservableCollection<ChannelRestrictionViewModel> ChannelItems { get; } = new ObservableCollection<ChannelRestrictionViewModel>();
    }
}
