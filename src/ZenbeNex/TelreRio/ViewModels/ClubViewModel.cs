/*
 * Holds one club's data for the club pages; only IsActivated raises change notification, and both
 * club view models listen for it to reload.
 */
using MiriRo.ServiceClients.Models;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class ClubViewModel : BaseViewModel
    {
        private bool _isActivated;

        public int Id { get; set; }
        public int QuestionnaireId { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public bool HasMandatoryData { get; set; }
        public bool HasAdditionalDataConsent { get; set; }
        public bool HasTermAgreement { get; set; }
        public bool HasPrivacyAgreement { get; set; }
        /// <summary>
        /// The other properties change without notification, so bindings refresh only for this one.
        /// </summary>
        public bool IsActivated { get => _isActivated; set => SetProperty(ref _isActivated, value); }
        public string DeactivationMessage { get; set; }
    }
}
