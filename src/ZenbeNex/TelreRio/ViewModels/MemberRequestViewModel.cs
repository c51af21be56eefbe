/*
 * Plain data holder for one member request on the family page, filled by
 * FamilyViewModel.PrepareMemberRequestViewModel; its auto-properties raise no change
 * notifications.
 */
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class MemberRequestViewModel
        : BaseViewModel
    {
        public long Id { get; set; }

        public MemberRequestTypes Type { get; set; }

        public MemberRequestDirections Direction { get; set; }

        public MemberViewModel Sender { get; set; }

        public MemberViewModel Reciever { get; set; }

        public string Message { get; set; }
    }
}
