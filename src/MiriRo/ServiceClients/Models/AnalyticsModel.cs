/*
 * Nested data shapes for analytics: a top-level result with a nullable start date, a currency code
 * and code/value data, plus threshold groups that each list partners with their own code/value
 * data.
 */
using System;
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class AnalyticsModel
    {
        public DateTime? dateFrom { get; set; }
        public string currencyCode { get; set; }

        public IEnumerable<AnalyticsThresholdGroupModel> thresholdGroups { get; set; }
        public IEnumerable<CodeValueModel> data { get; set; }
    }

    public class AnalyticsPartnerModel
    {
        public int? partnerId { get; set; }

        public string name { get; set; }

        public IEnumerable<CodeValueModel> data { get; set; }
    }

    public class AnalyticsThresholdGroupModel
    {
        public IEnumerable<AnalyticsPartnerModel> partners { get; set; }
    }

}
