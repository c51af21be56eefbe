/*
 * Holds the display data of one prize game together with its data, consent and agreement flags.
 * IsActivated is the only property here that raises a change notification when set, so a listener
 * can react to activation while the other values stay plain auto-properties.
 */
using System.Net.Http;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZenbeNex.TelreRio.Helpers;
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using ZenbeNex.TelreRio.Controls;
using Rg.Plugins.Popup.Extensions;

namespace ZenbeNex.TelreRio.ViewModels
{
    public class PrizeGameViewModel : BaseViewModel
    {
        private bool _isActivated;

        // PROPERTIES

        public int Id { get; set; }

        public int QuestionnaireId { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public bool HasMandatoryData { get; set; }

        public bool HasAdditionalDataConsent { get; set; }

        public bool HasTermAgreement { get; set; }

        public bool HasPrivacyAgreement { get; set; }

        public bool IsActivated
        {
            get => _isActivated;
            // SetProperty stores the value and notifies listeners; the prize games list subscribes
            // to this notification and runs its refresh when IsActivated changes.
            set => this.SetProperty(ref _isActivated, value);
        }

        public string DeactivationMessage { get; set; }
    }
}
