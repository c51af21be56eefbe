/*
 * Holds one donation option's partner and text data for binding; only Amount raises change
 * notification, so views update when it is set.
 */
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class DonationItemViewModel : BaseViewModel
    {
        private decimal _amount;

        public int PartnerId { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public decimal Amount { get => _amount; set => SetProperty(ref _amount, value); }
        public string AmountCurrency { get; set; }
    }
}
