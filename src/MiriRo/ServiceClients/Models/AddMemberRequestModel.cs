/*
 * Plain data pairing a nullable member id with a target card code.
 */
namespace MiriRo.ServiceClients.Models
{
    public class AddMemberRequestModel
    {
        public long? memberId { get; set; }

        public string targetCardCode { get; set; }

    }
}
