using System.Collections.Generic;

namespace ZenbeNex.TelreRio.Models
{
    public class OffersFiltersConfigModel
    {
        private int _offerTypeId;

        public int OfferTypeId
        {
            get { return _offerTypeId; }
            set
            {
                // Changing the offer type clears every selection, even when the same id is set
                // again.
                _offerTypeId = value;

                // Cleared in place because the dictionaries are read-only properties shared with
                // callers.
                PartnerIds.Clear();
                CategoryIds.Clear();
                OtherIds.Clear();
            }
        }

        /// <summary>
        /// Catches refresh if a different selection is made.
        /// </summary>
        public IDictionary<int, int> PartnerIds { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Catches refresh if a different selection is made.
        /// </summary>
        public IDictionary<int, int> CategoryIds { get; } = new Dictionary<int, int>();

        /// <summary>
        /// Filter IDs are not specific enough to be applied as a general filter.
        /// These are nesessary to remember for displaying selection or when switching between filtering modes. 
        /// </summary>
        public IDictionary<int, int> OtherIds { get; } = new Dictionary<int, int>();
    }
}
