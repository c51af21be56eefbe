/*
 * Small shared data shapes reused across other models: card input and card capability flags,
 * categories, clubs, code lists, code/value pairs, errors and key/value pairs. Club activation and
 * change requests both wrap an application form input, and ClubModel wraps the club's basic data
 * with consent, eligibility and status values of its own.
 */
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class CardInputModel
    {
        public string cardCode { get; set; }
    }

    public class CardModel
    {
        public string cardCode { get; set; }

        /// <summary>
        /// Nullable flags let null mean not supplied, which is distinct from false.
        /// </summary>
        public bool? canCollect { get; set; }

        public bool? canRedeem { get; set; }
    }

    public class CategoryModel
    {
        public int? categoryId { get; set; }

        public string name { get; set; }
    }

    public class ActivateClubRequestModel
    {
        public ApplicationFormInputModel applicationForm { get; set; }
    }

    public class ChangeClubRequestModel
    {
        public ApplicationFormInputModel applicationForm { get; set; }
    }

    public class ClubBasicDataModel
    {
        public int? clubId { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public string image { get; set; }

        public ClubTypeModel clubType { get; set; }

        public StatusModel status { get; set; }

        public ClubQuestionnaireModel questionnaire { get; set; }
    }

    public class ClubModel
    {
        public ClubBasicDataModel clubBasicData { get; set; }

        public bool? haveMandatoryData { get; set; }

        public bool? termAgreement { get; set; }

        public bool? privacyAgreement { get; set; }

        public bool? additionalDataConsent { get; set; }

        public bool? eligible { get; set; }

        /// <summary>
        /// This status sits beside clubBasicData.status; the two are separate values.
        /// </summary>
        public StatusModel status { get; set; }
    }

    public class ClubQuestionnaireModel
    {
        public int? questionnaireId { get; set; }
    }

    public class ClubTypeModel
    {
        public int? clubTypeId { get; set; }
    }

    public class CodeListItemModel
    {
        public int? codeListItemId { get; set; }

        public string name { get; set; }
    }

    public class CodeListModel
    {
        public IEnumerable<CodeListItemModel> codeListItems { get; set; }
    }

    public class CodeValueModel
    {
        public string code { get; set; }

        /// <summary>
        /// The number is nullable, so an entry may carry a code without a value.
        /// </summary>
        public decimal? valueNumber { get; set; }
    }

    /// <summary>
    /// With only an implicit parameterless constructor, this type meets the new() constraint of
    /// ServiceClientBadRequestException&lt;T&gt;.
    /// </summary>
    public class ErrorModel
    {
        public string code { get; set; }

        public string message { get; set; }
    }

    public class KeyValueModel
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
