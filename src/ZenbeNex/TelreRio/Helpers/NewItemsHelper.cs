/*
 * Tells whether there is anything new to show: offers flagged new or incoming member requests,
 * both read from the shared store singletons.
 */
using MiriRo.ServiceClients.Models;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Stores;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class NewItemsHelper
    {
        private readonly static MembersStore _membersStore = MembersStore.Instance;
        private readonly static OffersStore _offersStore = OffersStore.Instance;

        public static async Task<bool> CheckForNewItems()
        {
            var value = false;

            // The |= operator doesn't short-circuit, so both stores are queried even after new
            // offers are found.
            value |= await HasNewOffers();
            value |= await HasIncommingRequests();

            return value;
        }

        public static async Task<bool> HasIncommingRequests()
        {
            var data = await _membersStore.GetMemberIncommingRequests();

            // A null list makes the lifted comparison false, so it counts as nothing new.
            return data?.Count() > 0;
        }

        public static async Task<bool> HasNewOffers()
        {
            var data = await _offersStore.GetBasicData(false);

            return data
                .Where(x => x.offers != null)
                .SelectMany(x => x.offers.Where(y => y.isNew.GetValueOrDefault()))
                .Any();
        }
    }
}
