/*
 * Chooses a template for a mixed family list: member requests are styled by direction (incoming or
 * outgoing), and members by type (main or additional). Any other item, or an unmatched enum value,
 * falls through to Unknown.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public sealed class FamilyMembersRequestsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate Unknown { get; set; }

        public DataTemplate IncommingRequest { get; set; }
        public DataTemplate OutgoingRequest { get; set; }
        public DataTemplate MainMember { get; set; }
        public DataTemplate AdditionalMember { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The request check comes first and the member check is an else-if, so an item
            // matching both types is treated as a request.
            if (item is MemberRequestViewModel requestViewModel)
            {
                switch (requestViewModel.Direction)
                {
                    case MemberRequestDirections.Outgoing:
                        return OutgoingRequest;
                    case MemberRequestDirections.Incomming:
                        return IncommingRequest;
                    default:
                        // Break rather than return, so unmatched directions reach the shared
                        // Unknown return.
                        break;
                }
            }
            else if (item is MemberViewModel memberViewModel)
            {
                switch (memberViewModel.Type)
                {
                    case MemberTypes.Main:
                        return MainMember;
                    case MemberTypes.Additional:
                        return AdditionalMember;
                    default:
                        break;
                }
            }

            return Unknown;
        }
    }
}
