/*
 * Data shapes for members: application form input and answers, registration and change requests
 * with their validation error shapes, channel restrictions, member and other clubs, password
 * change input and requests between two members. Input answers name the question by
 * applicationFormQuestionId, while returned answers use questionId and add a status. Registration
 * and the club requests share ApplicationFormInputModel, so a questionnaire id, cards and answers
 * travel the same way.
 */
using System;
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class ApplicationFormAnswerInputModel
    {
        public int? applicationFormQuestionId { get; set; }

        public string answer { get; set; }
    }

    public class ApplicationFormAnswerModel
    {
        public int? questionId { get; set; }

        public string answer { get; set; }

        /// <summary>
        /// Each returned answer has its own status, separate from the answer text.
        /// </summary>
        public StatusModel status { get; set; }
    }

    public class ApplicationFormInputModel
    {
        public int? questionnaireId { get; set; }

        /// <summary>
        /// Cards are sent as CardInputModel objects carrying only a card code.
        /// </summary>
        public IEnumerable<CardInputModel> cards { get; set; }

        public IEnumerable<ApplicationFormAnswerInputModel> answers { get; set; }

        public bool? generateCard { get; set; }
    }

    public class ChangeDataRequestModel
    {
        public int? questionnaireId { get; set; }

        public IEnumerable<ApplicationFormAnswerInputModel> answers { get; set; }
    }

    public class ChangeValidationErrorModel
    {
        public IEnumerable<ApplicationFormAnswerModel> applicationFormAnswers { get; set; }
    }

    public class ChannelRestrictionModel
    {
        public int? channelId { get; set; }

        /// <summary>
        /// Each channel lists its topic ids as plain integers.
        /// </summary>
        public IEnumerable<int> topicIds { get; set; }
    }

    public class ChannelRestrictionsWrapperModel
    {
        public IEnumerable<ChannelRestrictionModel> channelRestrictions { get; set; }
    }

    public class MemberAnswersModel
    {
        public IEnumerable<ApplicationFormAnswerModel> applicationFormAnswers { get; set; }
    }

    public class MemberBasicDataModel
    {
        public long? memberId { get; set; }

        public long? accountId { get; set; }

        public MemberTypeModel memberType { get; set; }

        public string name { get; set; }

        public string lastName { get; set; }

        /// <summary>
        /// The token and its nullable expiry are held inside the member's basic data.
        /// </summary>
        public TokenModel token { get; set; }

        public bool? termAgreement { get; set; }

        public bool? privacyAgreement { get; set; }

        public IEnumerable<CardModel> cards { get; set; }

        public bool? haveMandatoryData { get; set; }

        public bool? requirePasswordChange { get; set; }

        public string publicKey { get; set; }
    }

    public class MemberClubsModel
    {
        public IEnumerable<ClubModel> membershipClubs { get; set; }

        public IEnumerable<ClubModel> otherClubs { get; set; }
    }

    public class MemberTypeModel
    {
        public int? memberTypeId { get; set; }
    }

    public class PasswordChangeInputModel
    {
        public string password { get; set; }

        public string oldPassword { get; set; }

        /// <summary>
        /// Besides the two passwords, the input carries a card code, names and a nullable birth
        /// date.
        /// </summary>
        public string cardCode { get; set; }

        public string name { get; set; }

        public string lastName { get; set; }

        public DateTime? birthDate { get; set; }
    }

    public class RegistrationRequestModel
    {
        public ApplicationFormInputModel applicationForm { get; set; }

        /// <summary>
        /// Nullable flag sent alongside the form; null is distinct from false.
        /// </summary>
        public bool? ignoreDuplicates { get; set; }
    }

    /// <summary>
    /// Adds no members, so it has exactly the shape of ChangeValidationErrorModel.
    /// </summary>
    public class RegistrationValidationErrorModel : ChangeValidationErrorModel
    {

    }

    public class RequestDirectionModel
    {
        public int? requestDirectionId { get; set; }
    }

    public class RequestModel
    {
        public long? requestId { get; set; }

        public RequestDirectionModel requestDirection { get; set; }

        public RequestTypeModel requestType { get; set; }

        public MemberBasicDataModel memberFrom { get; set; }

        /// <summary>
        /// Both sides of a request embed the full member basic data, not only an id.
        /// </summary>
        public MemberBasicDataModel memberTo { get; set; }
    }

    public class RequestTypeModel
    {
        public int? requestTypeId { get; set; }

        public string name { get; set; }
    }
}
