/*
 * Maps service ClubModel objects into ClubViewModel and PrizeGameViewModel instances, filling the
 * same fields the same way for both. Missing nested data becomes 0, null or false instead of
 * throwing. The deactivation text is picked by club id from a fixed table, with a generic
 * fallback. Only a null model itself raises an exception.
 */
using MiriRo.ServiceClients.Models;
using System;
using System.Collections.Generic;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class ClubsHelper
    {
        public const int FILTER_CLUB_TYPE_ID = 1;
        public const int FILTER_CLUB_STATUS_ID = 80;

        public const int CHILDRENS_CLUB_ID = 1;

        /// <summary>
        /// HTML deactivation texts keyed by club id. Key 0 is the generic fallback and must stay
        /// present, because ResolveDeactivationMessage reads it with the indexer. Key 1 matches
        /// CHILDRENS_CLUB_ID.
        /// </summary>
        private static readonly IDictionary<int, string> DEACTIVATION_MESSAGES = new Dictionary<int, string>()
        {
            [0] = "<p>Ako se želite iščlaniti iz kluba, pritisnite na gumb (\"Želim se iščlaniti\").</p>",
            [1] = "<p><b>Ako se želite iščlaniti iz MiriRo Dječjeg kluba, slijedite niže navedene upute.</b></p><p>Pritiskom na gumb (\"Želim se iščlaniti\"), podnosite zahtjev za prestankom Vašeg članstva u MiriRo Dječjem klubu. Po prestanku Vašeg članstva u MiriRo Dječjem klubu, a sukladno našim Pravilima privatnosti, trajno brišemo Vaše osobne podatke. Jednako tako, trajno gubite sva svoja prava koja ste imali kao član kluba, uključujući i pravo na sve dotad stečene pogodnosti.</p><p>Istupanjem iz MiriRo Dječjeg kluba nepovratno se brišu Vaši osobni podaci te ukoliko želite ponovno ostvarivati pogodnosti MiriRo Dječjeg kluba, morate ponovno ispuniti pristupnicu i učlaniti se.</p>",
        };

        public static ClubViewModel PrepareClubViewModel(ClubModel model)
        {
            if (model is null)
                throw new ArgumentNullException("model cannot be null");

            return new ClubViewModel
            {
                Id = model.clubBasicData?.clubId ?? default,
                QuestionnaireId = model.clubBasicData?.questionnaire?.questionnaireId ?? default,
                Title = model.clubBasicData?.name,
                Description = model.clubBasicData?.description,
                ImageUrl = model.clubBasicData?.image,
                HasMandatoryData = model.haveMandatoryData ?? false,
                HasAdditionalDataConsent = model.additionalDataConsent ?? false,
                HasTermAgreement = model.termAgreement ?? false,
                HasPrivacyAgreement = model.privacyAgreement ?? false,
                IsActivated = model.status?.statusId == (int)MemberClubStatuses.Active,
                DeactivationMessage = ResolveDeactivationMessage(model.clubBasicData?.clubId ?? default)
            };
        }

        /// <summary>
        /// Field for field identical to PrepareClubViewModel but targeting PrizeGameViewModel; the
        /// two mappings are written separately, so an edit to one does not reach the other.
        /// </summary>
        public static PrizeGameViewModel PreparePrizeGameViewModel(ClubModel model)
        {
            if (model is null)
                throw new ArgumentNullException("model cannot be null");

            return new PrizeGameViewModel
            {
                Id = model.clubBasicData?.clubId ?? default,
                QuestionnaireId = model.clubBasicData?.questionnaire?.questionnaireId ?? default,
                Title = model.clubBasicData?.name,
                Description = model.clubBasicData?.description,
                ImageUrl = model.clubBasicData?.image,
                HasMandatoryData = model.haveMandatoryData ?? false,
                HasAdditionalDataConsent = model.additionalDataConsent ?? false,
                HasTermAgreement = model.termAgreement ?? false,
                HasPrivacyAgreement = model.privacyAgreement ?? false,
                IsActivated = model.status?.statusId == (int)MemberClubStatuses.Active,
                DeactivationMessage = ResolveDeactivationMessage(model.clubBasicData?.clubId ?? default)
            };
        }

        /// <summary>
        /// Returns the club's own text when the table has one, else the key-0 text: club id 1 gets
        /// its specific message, while id 5 or 0 gets the generic one.
        /// </summary>
        private static string ResolveDeactivationMessage(int clubId)
        {
            if (DEACTIVATION_MESSAGES.TryGetValue(clubId, out var message))
                return message;

            return DEACTIVATION_MESSAGES[0];
        }
    }
}
