/*
 * Shapes for questionnaires: a questionnaire holds groups, each group holds items, and each item
 * is a question with control type and size, choices and validation rules. StatusModel and
 * TokenModel are shared shapes used by other models.
 */
using System;
using System.Collections.Generic;

namespace MiriRo.ServiceClients.Models
{
    public class QuestionnaireGroupModel
    {
        public string title { get; set; }

        public string description { get; set; }

        public IEnumerable<QuestionnaireItemModel> items { get; set; }
    }

    public class QuestionnaireItemChoiceModel
    {
        public string name { get; set; }

        public string value { get; set; }

        /// <summary>
        /// Nothing here limits how many choices are marked default.
        /// </summary>
        public bool? isDefault { get; set; }
    }

    public class QuestionnaireItemModel
    {
        public int? questionId { get; set; }

        /// <summary>
        /// Control type and size are strings, not enums.
        /// </summary>
        public string controlType { get; set; }

        public string controlSize { get; set; }

        public string question { get; set; }

        public string description { get; set; }

        public string placeholder { get; set; }

        public bool? readOnly { get; set; }

        public IEnumerable<QuestionnaireItemChoiceModel> choices { get; set; }

        public IEnumerable<QuestionnaireItemValidationRuleModel> validationRules { get; set; }
    }

    public class QuestionnaireItemValidationRuleModel
    {
        public string type { get; set; }

        public string message { get; set; }

        /// <summary>
        /// Typed dynamic, so members of this data are resolved only at run time with no
        /// compile-time checks.
        /// </summary>
        public dynamic data { get; set; }
    }

    public class QuestionnaireModel
    {
        public int? questionnaireId { get; set; }

        public string name { get; set; }

        public string description { get; set; }

        public IEnumerable<QuestionnaireGroupModel> groups { get; set; }
    }

    public class StatusModel
    {
        public int? statusId { get; set; }

        public string name { get; set; }

        public string description { get; set; }
    }

    public class TokenModel
    {
        public string token { get; set; }

        /// <summary>
        /// Expiry is nullable, so a token may carry no expiry date.
        /// </summary>
        public DateTime? expiryDate { get; set; }
    }
}
