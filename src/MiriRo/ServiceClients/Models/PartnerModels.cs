/*
 * Partner data: PartnerModel holds an id, name and image, and PartnerActionModel ties names,
 * descriptions, a nullable amount and its currency code to one embedded partner.
 */
namespace MiriRo.ServiceClients.Models
{
    public class PartnerActionModel
    {
        public string name { get; set; }

        public string description { get; set; }

        public string shortDescription { get; set; }

        public PartnerModel partner { get; set; }

        public decimal? amount { get; set; }

        public string currencyCode { get; set; }
    }

    public class PartnerModel
    {
        public int? partnerId { get; set; }

        public string name { get; set; }

        public string image { get; set; }
    }
}
