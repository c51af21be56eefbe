/*
 * Links a questionnaire model to its Xamarin.Forms view models. It builds item validation rules
 * from the model's rule descriptors, fills view models grouped into sections, checks answers,
 * turns answers back into submission strings and copies server-side errors onto items. The
 * constructor may insert a password confirmation item into the model, then builds a rules
 * dictionary keyed by question id, which CreateMetaDescriptor, PrepareViewModel and both Validate
 * overloads read. ExtractItemValues and FormatItemValue look items up in the same model to decide
 * what is sent and in what format. An item's rules run in Priority order, and the first failing
 * rule's message becomes the item's error.
 */
using MiriRo.ServiceClients.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// One instance serves one questionnaire model for its whole lifetime. That model supplies
    /// rules, control types and formatting, and the constructor may change it in place.
    /// </summary>
    public class QuestionnaireHelper
    {
        /// <summary>
        /// Control type codes as they appear in an item model's controlType. The switch statements,
        /// == checks and the CONTROL_TYPES dictionary all compare them ordinally and
        /// case-sensitively.
        /// </summary>
        public const string CONTROL_TYPE_UNKNOWN = "UNKNOWN";
        public const string CONTROL_TYPE_SECTION = "SECTION";
        public const string CONTROL_TYPE_HORIZONTALLINE = "HORIZONTALLINE";
        public const string CONTROL_TYPE_TEXTBOX = "TEXTBOX";
        public const string CONTROL_TYPE_TEXTAREA = "TEXTAREA";
        public const string CONTROL_TYPE_CHECKBOX = "CHECKBOX";
        public const string CONTROL_TYPE_DATEPICKER = "DATEPICKER";
        public const string CONTROL_TYPE_DATETIMEPICKER = "DATETIMEPICKER";
        public const string CONTROL_TYPE_TIMEPICKER = "TIMEPICKER";
        public const string CONTROL_TYPE_DROPDOWN = "DROPDOWN";
        public const string CONTROL_TYPE_CHECKBOXLIST = "CHECKBOXLIST";
        public const string CONTROL_TYPE_RADIOBUTTONLIST = "RADIOBUTTONLIST";
        public const string CONTROL_TYPE_PASSWORD = "PASSWORD";
        public const string CONTROL_TYPE_INVERTEDCHECKBOX = "INVERTEDCHECKBOX";
        public const string CONTROL_TYPE_IMAGE = "IMAGE";
        public const string CONTROL_TYPE_RATINGBAR = "RATINGBAR";
        public const string CONTROL_TYPE_TEXT = "TEXT";
        public const string CONTROL_TYPE_TEXTBOX_NUMBER = "TEXTBOX-NUMBER";
        public const string CONTROL_TYPE_TEXTBOX_EMAIL = "TEXTBOX-EMAIL";
        public const string CONTROL_TYPE_TEXTBOX_PHONE = "TEXTBOX-PHONE";
        public const string CONTROL_TYPE_SECTION_BEGIN = "SECTION-BEGIN";
        public const string CONTROL_TYPE_SECTION_END = "SECTION-END";
        public const string CONTROL_TYPE_POP_UP = "POP-UP";
        public const string CONTROL_TYPE_DROPDOWNLIST = "DROPDOWNLIST";
        public const string CONTROL_TYPE_SEARCH_CAMPAIGN_OFFER = "SEARCHCAMPAIGNOFFER";
        public const string CONTROL_TYPE_PASSWORD_CONFIRM = "PASSWORD_CONFIRM";

        /// <summary>
        /// Control size codes. Item models pass their size to view models unchanged, and the
        /// confirmation item built in InterpolateRegistration uses NORMAL.
        /// </summary>
        public const string CONTROL_SIZE_NORMAL = "NORMAL";
        public const string CONTROL_SIZE_LARGE = "LARGE";
        public const string CONTROL_SIZE_SMALL = "SMALL";
        public const string CONTROL_SIZE_WIDE = "WIDE";

        /// <summary>
        /// Fixed question ids that the registration and household logic in this file looks up.
        /// </summary>
        public static class MemberProfile
        {
            public const int CARD_CODE_QUESTION_ID = 15;
            public const int PASSWORD_QUESTION_ID = 30;
            /// <summary>
            /// Question id of the confirmation item created in InterpolateRegistration.
            /// </summary>
            public const int CONFIRM_PASSWORD_QUESTION_ID = -1030;
            public const int TERM_AGREEMENT_QUESTION_ID = 13;
            public const int PRIVACY_AGREEMENT_QUESTION_ID = 203;
            /// <summary>
            /// After answers are prefilled, PrepareViewModel replays AnswerChanged for the item
            /// with this id.
            /// </summary>
            public const int HOUSEHOLD_SIZE_QUESTION_ID = 64;
            public const int HOUSEHOLD_PERSON_1 = 65;
            public const int HOUSEHOLD_PERSON_2 = 66;
            public const int HOUSEHOLD_PERSON_3 = 67;
            public const int HOUSEHOLD_PERSON_4 = 68;
            public const int HOUSEHOLD_PERSON_5 = 69;
            public const int HOUSEHOLD_PERSON_6 = 70;

            /// <summary>
            /// The six household person ids in ascending order, so index 0 holds person 1.
            /// </summary>
            public static readonly int[] HOUSEHOLD_PERSONS = new int[] { HOUSEHOLD_PERSON_1, HOUSEHOLD_PERSON_2, HOUSEHOLD_PERSON_3, HOUSEHOLD_PERSON_4, HOUSEHOLD_PERSON_5, HOUSEHOLD_PERSON_6 };
        }

        public static class ClubsProfile
        {
            public const string TERM_AGREEMENT_QUESTION_ID = "TERM_AGREEMENT_QUESTION_ID";
            public const string PRIVACY_AGREEMENT_QUESTION_ID = "PRIVACY_AGREEMENT_QUESTION_ID";

            /// <summary>
            /// Maps each of the two agreement keys above to a question id.
            /// </summary>
            public static Dictionary<string, int> IRREVOCABLES { get; } = new Dictionary<string, int> {
                { TERM_AGREEMENT_QUESTION_ID, 193 },
                { PRIVACY_AGREEMENT_QUESTION_ID, 205 }
            };
        }

        /// <summary>
        /// Settings for each control type. In this file IsControlTypeSumbittable reads only
        /// DisableSubmit, and it treats null as false.
        /// </summary>
        private class ControlTypeInfo
        {
            public String[] LimitedProperties { get; set; }
            public Boolean? EnableChoices { get; set; }
            public Boolean? DisableSubmit { get; set; }
        }

        /// <summary>
        /// Lower and upper limits read from a rule's JSON data. A null limit leaves that side open,
        /// because any comparison with a null nullable value is false.
        /// </summary>
        private class Bounds<T>
        {
            public T min { get; set; }
            public T max { get; set; }
        }

        /// <summary>
        /// Control types the helper knows. A type missing here, such as CHECKBOXLIST, DROPDOWNLIST,
        /// SEARCHCAMPAIGNOFFER or UNKNOWN, counts as not submittable. So do entries with
        /// DisableSubmit set: the layout types, and PASSWORD_CONFIRM, which is validated but never
        /// sent.
        /// </summary>
        private static readonly IDictionary<String, ControlTypeInfo> CONTROL_TYPES
            = new Dictionary<String, ControlTypeInfo>
            {   { CONTROL_TYPE_SECTION, new ControlTypeInfo { LimitedProperties = new String[] { "Question", "Description", "Placeholder" }, DisableSubmit = true } },
                { CONTROL_TYPE_HORIZONTALLINE, new ControlTypeInfo { LimitedProperties = new String[] { }, DisableSubmit = true } },
                { CONTROL_TYPE_TEXTBOX, new ControlTypeInfo { } },
                { CONTROL_TYPE_TEXTBOX_NUMBER, new ControlTypeInfo { } },
                { CONTROL_TYPE_TEXTBOX_EMAIL, new ControlTypeInfo { } },
                { CONTROL_TYPE_TEXTBOX_PHONE, new ControlTypeInfo { } },
                { CONTROL_TYPE_TEXTAREA, new ControlTypeInfo { } },
                { CONTROL_TYPE_CHECKBOX, new ControlTypeInfo { } },
                { CONTROL_TYPE_INVERTEDCHECKBOX, new ControlTypeInfo { } },
                { CONTROL_TYPE_POP_UP, new ControlTypeInfo { } },
                { CONTROL_TYPE_DATEPICKER, new ControlTypeInfo { } },
                { CONTROL_TYPE_DATETIMEPICKER, new ControlTypeInfo { } },
                { CONTROL_TYPE_TIMEPICKER, new ControlTypeInfo { } },
                { CONTROL_TYPE_DROPDOWN, new ControlTypeInfo { EnableChoices = true } },
                { CONTROL_TYPE_RADIOBUTTONLIST, new ControlTypeInfo { EnableChoices = true } },
                { CONTROL_TYPE_PASSWORD, new ControlTypeInfo { } },
                { CONTROL_TYPE_IMAGE, new ControlTypeInfo { LimitedProperties = new String[] { "Question", "Description", "Placeholder" }, DisableSubmit = true } },
                { CONTROL_TYPE_RATINGBAR, new ControlTypeInfo { EnableChoices = true } },
                { CONTROL_TYPE_TEXT, new ControlTypeInfo { LimitedProperties = new String[] { "Question", "Description", "Placeholder" }, DisableSubmit = true } },
                { CONTROL_TYPE_SECTION_BEGIN, new ControlTypeInfo { LimitedProperties = new String[] { "Question", "Description", "Placeholder" }, DisableSubmit = true } },
                { CONTROL_TYPE_SECTION_END, new ControlTypeInfo { LimitedProperties = new String[] { }, DisableSubmit = true } },
                { CONTROL_TYPE_PASSWORD_CONFIRM, new ControlTypeInfo { DisableSubmit = true } }
            };

        /// <summary>
        /// Used by CreateValidationRule to convert rule data tokens into arrays and bounds objects.
        /// Null JSON values are skipped rather than assigned, so a missing bound stays null.
        /// </summary>
        private static readonly JsonSerializer JSON_SERIALIZER
            = new JsonSerializer
            {   Culture = new CultureInfo("en-GB"),
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatString = "DD.MM.YYYY hh:mm:ss"
            };

        /// <summary>
        /// Turns one rule descriptor into a rule that can run. Data read from JSON is a token, so
        /// list rules expect a JArray and bounds rules a JObject. The local rules expect the plain
        /// .NET objects that InterpolateRegistration stores. If the data has another shape, the
        /// cast yields null and the resulting rule accepts every value.
        /// </summary>
        private static QuestionnaireItemValidationRule CreateValidationRule(QuestionnaireItemValidationRuleModel source)
        {
            QuestionnaireItemValidationRule destination;
            switch (source.type)
            {
                case QuestionnaireItemValidationRule.TYPE_REQUIRED:
                    destination = new RequiredValidationRule();
                    break;
                case QuestionnaireItemValidationRule.TYPE_REQUIRED_OR:
                    // Example: data [12, 14] becomes the ids 12 and 14, whose answers the rule
                    // checks.
                    destination = new RequiredOrValidationRule((source.data as JArray)?.ToObject<Int32[]>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_REQUIRED_WITH:
                    destination = new RequiredWithValidationRule((source.data as JArray)?.ToObject<Int32[]>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_OPTIONAL_XOR:
                    destination = new OptionalXorValidationRule((source.data as JArray)?.ToObject<Int32[]>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_REGULAR_EXPRESSION:
                    destination = new RegularExpressionValidationRule(source.data as String);
                    break;
                case QuestionnaireItemValidationRule.TYPE_LENGTH_BOUNDS:
                    destination = new LengthBoundsValidationRule((source.data as JObject)?.ToObject<Bounds<Int32?>>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_NUMBER_BOUNDS:
                    destination = new NumberBoundsValidationRule((source.data as JObject)?.ToObject<Bounds<Int32?>>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_DATE_BOUNDS:
                    destination = new DateBoundsValidationRule((source.data as JObject)?.ToObject<Bounds<DateTime?>>(JSON_SERIALIZER));
                    break;
                case QuestionnaireItemValidationRule.TYPE_LOCAL_PASSWORD_POLICY:
                    // Only a PasswordPolicy object works here, as set by InterpolateRegistration.
                    // Data that came from JSON would cast to null, and the rule would then always
                    // pass.
                    destination = new LocalPasswordPolicyValidationRule(source.data as PasswordPolicy);
                    break;
                case QuestionnaireItemValidationRule.TYPE_LOCAL_CONFRIM:
                    destination = new LocalConfirmValidationRule(source.data as Int32[]);
                    break;
                default:
                    // Any type without a case, including the CHECK constants, lands here. It keeps
                    // its type name but always passes, so it never blocks an answer locally.
                    destination = new UndefinedValidationRule(source.type);
                    break;
            }
            // This message is what Validate returns for the item when this rule fails.
            destination.Message = source.message;
            return destination;
        }

        /// <summary>
        /// Base class for all rules. Validate receives the item's own answer plus other items'
        /// answers keyed by question id, which the cross-item rules read. Priority orders an item's
        /// rules, lowest first, and ErrorCategory stays null unless a subclass overrides it.
        /// </summary>
        private abstract class QuestionnaireItemValidationRule
        {
            public const String TYPE_REQUIRED = "REQUIRED";
            public const String TYPE_REQUIRED_OR = "REQUIREDOR";
            public const String TYPE_REQUIRED_WITH = "REQUIREDWITH";
            public const String TYPE_OPTIONAL_XOR = "OPTIONALXOR";
            public const String TYPE_REGULAR_EXPRESSION = "REGULAREXPRESSION";
            public const String TYPE_LENGTH_BOUNDS = "LENGTHBOUNDS";
            public const String TYPE_NUMBER_BOUNDS = "NUMBERBOUNDS";
            public const String TYPE_DATE_BOUNDS = "DATEBOUNDS";
            /// <summary>
            /// The CHECK type names have no case in CreateValidationRule, so they produce an
            /// UndefinedValidationRule.
            /// </summary>
            public const String TYPE_CHECK_ZIPCODE = "CHECK ZIPCODE";
            public const String TYPE_CHECK_OIB = "CHECK OIB";
            public const String TYPE_CHECK_JMBG = "CHECK JMBG";
            public const String TYPE_CHECK_CONTACT = "CHECK CONTACT";
            public const String TYPE_CHECK_PASSWORD = "CHECK PASSWORD";
            public const String TYPE_CHECK_UNIQUE = "CHECK UNIQUE";
            public const String TYPE_LOCAL_PASSWORD_POLICY = "LOCAL_PASSWORD_POLICY";
            public const String TYPE_LOCAL_CONFRIM = "LOCAL_CONFRIM";

            protected QuestionnaireItemValidationRule(String type)
            {
                Type = type;
            }

            public String Type { get; }
            public String Message { get; set; }
            public virtual String ErrorCategory { get { return null; } }
            /// <summary>
            /// Rules that don't override this run after the required-style rules, which return
            /// Int32.MinValue.
            /// </summary>
            public virtual Int32 Priority { get { return Int32.MaxValue; } }
            public abstract Boolean Validate(String value, IDictionary<Int32, String> values);
        }

        /// <summary>
        /// Adds a typed Data payload. The default Validate accepts everything, so each concrete
        /// rule overrides it.
        /// </summary>
        private class QuestionnaireItemValidationRule<T> : QuestionnaireItemValidationRule
        {
            public QuestionnaireItemValidationRule(String type, T data)
                : base(type)
            {
                Data = data;
            }

            public T Data { get; set; }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                return true;
            }
        }

        private class UndefinedValidationRule : QuestionnaireItemValidationRule
        {
            public UndefinedValidationRule(String type)
                : base(type)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                return true;
            }
        }

        private class RequiredValidationRule : QuestionnaireItemValidationRule
        {
            public RequiredValidationRule()
                : base(TYPE_REQUIRED)
            { }

            /// <summary>
            /// Sorting to the front means an empty required field reports this message rather than
            /// a bounds or pattern message.
            /// </summary>
            public override Int32 Priority { get { return Int32.MinValue; } }

            /// <summary>
            /// Null and empty answers fail, while a whitespace-only answer passes.
            /// </summary>
            public override Boolean Validate(String value, IDictionary<Int32, String> values = null)
            {
                return !String.IsNullOrEmpty(value);
            }
        }

        /// <summary>
        /// Accepts an empty answer if at least one item listed in Data has a non-empty answer.
        /// Example: with Data [10, 11], an empty own value and values {11: "x"}, the result is
        /// true. With values {} it is false.
        /// </summary>
        private class RequiredOrValidationRule : QuestionnaireItemValidationRule<Int32[]>
        {
            public RequiredOrValidationRule(Int32[] data = null)
                : base(TYPE_REQUIRED_OR, data) { }

            public override Int32 Priority { get { return Int32.MinValue; } }

            /// <summary>
            /// Marks this rule's failures as warnings for any code that reads ErrorCategory.
            /// </summary>
            public override String ErrorCategory { get { return "warning"; } }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    return true;
                }
                // With no listed items there is nothing to fall back on, so the empty answer is
                // allowed.
                if (Data == null || Data.Length == 0)
                {
                    return true;
                }
                foreach (Int32 itemId in Data)
                {
                    // values is only read here, once the own answer is empty and Data is not. In
                    // that case a null values makes ContainsKey throw.
                    if (values.ContainsKey(itemId) && !String.IsNullOrEmpty(values[itemId]))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Rejects an empty answer if any item listed in Data has an answer, so this item becomes
        /// required together with those items. The confirmation item uses it with the password id:
        /// an empty confirmation with a filled password gives false.
        /// </summary>
        private class RequiredWithValidationRule : QuestionnaireItemValidationRule<Int32[]>
        {
            public RequiredWithValidationRule(Int32[] data = null)
                : base(TYPE_REQUIRED_WITH, data) { }

            public override Int32 Priority { get { return Int32.MinValue; } }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    return true;
                }
                // With no listed items, the empty answer is allowed.
                if (Data == null || Data.Length == 0)
                {
                    return true;
                }
                foreach (Int32 itemId in Data)
                {
                    if (values.ContainsKey(itemId) && !String.IsNullOrEmpty(values[itemId]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Rejects a filled answer if any listed item is also filled, so at most one item of the
        /// group holds a value. All of them empty passes. Example: Data [20], own value "a" and
        /// values {20: "b"} give false.
        /// </summary>
        private class OptionalXorValidationRule : QuestionnaireItemValidationRule<Int32[]>
        {
            public OptionalXorValidationRule(Int32[] data = null)
                : base(TYPE_OPTIONAL_XOR, data) { }

            public override String ErrorCategory { get { return "warning"; } }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                // An empty answer can't clash with another item, so it passes before any lookup.
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }
                if (Data == null || Data.Length == 0)
                {
                    return true;
                }
                foreach (Int32 itemId in Data)
                {
                    if (values.ContainsKey(itemId) && !String.IsNullOrEmpty(values[itemId]))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Checks a filled answer against the pattern in Data. IsMatch succeeds on a match anywhere
        /// in the string unless the pattern has its own anchors, and a new Regex is built on every
        /// call.
        /// </summary>
        private class RegularExpressionValidationRule : QuestionnaireItemValidationRule<String>
        {
            public RegularExpressionValidationRule(String data = null)
                : base(TYPE_REGULAR_EXPRESSION, data)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                // A missing pattern or an empty answer passes, because emptiness is left to the
                // required rules.
                if (String.IsNullOrEmpty(Data))
                {
                    return true;
                }
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }
                // An invalid pattern makes the Regex constructor throw ArgumentException during
                // validation.
                Regex regex = new Regex(Data);
                if (!regex.IsMatch(value ?? String.Empty))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Checks the character count of a filled answer against the bounds. Example: with min 3
        /// and max null, "ab" gives 2 &lt; 3, so the result is false. "abcdef" passes because the
        /// max side is open.
        /// </summary>
        private class LengthBoundsValidationRule : QuestionnaireItemValidationRule<Bounds<Int32?>>
        {
            public LengthBoundsValidationRule(Bounds<Int32?> data = null)
                : base(TYPE_LENGTH_BOUNDS, data)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (Data == null)
                {
                    return true;
                }
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }

                int valueLength = value?.Length ?? 0;

                // A comparison with a null bound is false, so a null min or max never causes a
                // failure.
                if (valueLength < Data?.min || valueLength > Data?.max)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Requires a filled answer to parse as a whole Int32 within the bounds, both ends
        /// inclusive. Text, decimals and values beyond Int32 fail the parse. Example: with min 1
        /// and max 6, "7" fails and "3" passes.
        /// </summary>
        private class NumberBoundsValidationRule : QuestionnaireItemValidationRule<Bounds<Int32?>>
        {
            public NumberBoundsValidationRule(Bounds<Int32?> data = null)
                : base(TYPE_NUMBER_BOUNDS, data)
            { }

            /// <summary>
            /// Lets a derived rule reuse the same check under another type name.
            /// </summary>
            public NumberBoundsValidationRule(String type, Bounds<Int32?> data = null)
                : base(type, data)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (Data == null)
                {
                    return true;
                }
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }

                int number;
                // TryParse uses the current culture's number format.
                if (!Int32.TryParse(value, out number))
                {
                    return false;
                }

                if (number < Data?.min || number > Data?.max)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Parses a filled answer with the current culture and checks it against the date bounds,
        /// both ends inclusive. Text that doesn't parse fails.
        /// </summary>
        private class DateBoundsValidationRule : QuestionnaireItemValidationRule<Bounds<DateTime?>>
        {
            public DateBoundsValidationRule(Bounds<DateTime?> data = null)
                : base(TYPE_DATE_BOUNDS, data)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (Data == null)
                {
                    return true;
                }
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }

                DateTime date;
                if (!DateTime.TryParse(value, out date))
                {
                    return false;
                }

                if (date < Data?.min || date > Data?.max)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Hands a filled answer to the policy object's Validate. Empty answers are left to the
        /// required rules.
        /// </summary>
        private class LocalPasswordPolicyValidationRule : QuestionnaireItemValidationRule<PasswordPolicy>
        {
            public LocalPasswordPolicyValidationRule(PasswordPolicy data = null)
                : base(TYPE_LOCAL_PASSWORD_POLICY, data)
            { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                if (Data == null)
                {
                    return true;
                }
                if (String.IsNullOrEmpty(value))
                {
                    return true;
                }
                return Data.Validate(value);
            }
        }

        /// <summary>
        /// Fails if any listed item has an entry in values that differs from this answer under
        /// ordinal comparison. Listed items with no entry are ignored. Unlike the other rules, an
        /// empty answer is compared too. Example: Data [30], value "abc" and values {30: "abd"}
        /// give false.
        /// </summary>
        private class LocalConfirmValidationRule : QuestionnaireItemValidationRule<Int32[]>
        {
            public LocalConfirmValidationRule(Int32[] data = null)
                : base(TYPE_LOCAL_CONFRIM, data) { }

            public override Boolean Validate(String value, IDictionary<Int32, String> values)
            {
                // With no ids to compare against, the answer passes.
                if (Data == null || Data.Length == 0)
                {
                    return true;
                }
                foreach (Int32 itemId in Data)
                {
                    if (values.TryGetValue(itemId, out String itemValue) && value != itemValue)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// The model this helper serves. The constructor may have changed it before storing it.
        /// </summary>
        private readonly QuestionnaireModel _questionnaire;
        /// <summary>
        /// Rules per question id. The Select in ExtractItemValidationRules is never materialized,
        /// so each enumeration of a sequence runs CreateValidationRule again.
        /// </summary>
        private readonly IDictionary<Int32, IEnumerable<QuestionnaireItemValidationRule>> _validationRules;

        /// <summary>
        /// The registration step runs before the rules are extracted, so the added password policy
        /// rule and the confirmation item also get rules.
        /// </summary>
        public QuestionnaireHelper(QuestionnaireModel questionnaire, Boolean isRegistrationContext = false)
        {
            if (questionnaire == null)
            {
                throw new ArgumentNullException($"{nameof(questionnaire)} cannot be null");
            }
            if (isRegistrationContext)
            {
                InterpolateRegistration(questionnaire);
            }
            _questionnaire = questionnaire;
            _validationRules = ExtractItemValidationRules();
        }

        /// <summary>
        /// Changes the model in place. It adds a local password policy rule to the password item
        /// and inserts a confirmation item right after it. That item's rules require it once the
        /// password is filled and require it to equal the password. Its REQUIREDWITH data is a
        /// JArray because CreateValidationRule reads that type from a JArray, while its
        /// LOCAL_CONFRIM data is an int array as LocalConfirmValidationRule expects.
        /// </summary>
        private void InterpolateRegistration(QuestionnaireModel questionnaire)
        {
            QuestionnaireGroupModel group = questionnaire.groups.FirstOrDefault();
            if (group == null)
            {
                return;
            }
            List<QuestionnaireItemModel> items = group.items?.ToList();
            if (items == null || items.Count == 0)
            {
                return;
            }
            // Only the first group is searched, and the method returns without changes when it has
            // no items or no password question.
            QuestionnaireItemModel passwordItem = items.FirstOrDefault(x => x.questionId == MemberProfile.PASSWORD_QUESTION_ID);
            if (passwordItem == null)
            {
                return;
            }
            List<QuestionnaireItemValidationRuleModel> passwordItemValidationRules = passwordItem.validationRules.ToList();
            passwordItemValidationRules.Add(new QuestionnaireItemValidationRuleModel { type = "LOCAL_PASSWORD_POLICY", message = "Lozinka ne zadovoljava sigurnosne standarde", data = PasswordPolicy.Instance });
            passwordItem.validationRules = passwordItemValidationRules;
            QuestionnaireItemModel passwordConfirmItem = new QuestionnaireItemModel
            {
                controlType = CONTROL_TYPE_PASSWORD_CONFIRM,
                controlSize = CONTROL_SIZE_NORMAL,
                questionId = MemberProfile.CONFIRM_PASSWORD_QUESTION_ID,
                question = "Potvrda lozinke",
                validationRules = new QuestionnaireItemValidationRuleModel[]
                {
                    new QuestionnaireItemValidationRuleModel { type = "REQUIREDWITH", message = "Podatak je obavezan", data = new JArray(MemberProfile.PASSWORD_QUESTION_ID) },
                    new QuestionnaireItemValidationRuleModel { type = "LOCAL_CONFRIM", message = "Lozinke se razlikuju", data = new int[] { MemberProfile.PASSWORD_QUESTION_ID } }
                }
            };
            // The confirmation item goes at the index just after the password item: appended if
            // the password is last, inserted otherwise. Example: a password at index 2 of 5 items
            // gives index 3.
            Int32 passwordItemIndex = items.IndexOf(passwordItem) + 1;
            if (passwordItemIndex == items.Count)
            {
                items.Add(passwordConfirmItem);
            }
            else
            {
                items.Insert(passwordItemIndex, passwordConfirmItem);
            }
            // The rebuilt list replaces the group's items, so later reads of the model see the
            // confirmation item.
            group.items = items;
        }

        /// <summary>
        /// True only for types listed in CONTROL_TYPES whose DisableSubmit is not true. A null type
        /// is looked up as the empty string and gives false.
        /// </summary>
        private Boolean IsControlTypeSumbittable(String controlType)
        {
            if (CONTROL_TYPES.TryGetValue(controlType ?? String.Empty, out ControlTypeInfo controlTypeInfo))
            {
                return !(controlTypeInfo.DisableSubmit ?? false);
            }
            return false;
        }

        /// <summary>
        /// Derives input hints for an item: a keyboard for email, number and phone text boxes, a
        /// maximum length from a length bounds rule, and a date range from a date bounds rule.
        /// Items without rules, or of other types, keep the descriptor's defaults. If an item has
        /// several bounds rules of one kind, the last one wins.
        /// </summary>
        private QuestionnaireItemMetaDescriptor CreateMetaDescriptor(QuestionnaireItemModel itemModel)
        {
            if (itemModel == null)
            {
                throw new ArgumentNullException($"{nameof(itemModel)} cannot be null");
            }
            QuestionnaireItemMetaDescriptor metaDescriptor = new QuestionnaireItemMetaDescriptor();
            switch (itemModel.controlType)
            {
                case CONTROL_TYPE_TEXTBOX_EMAIL:
                    metaDescriptor.Keyboard = Keyboard.Email;
                    break;
                case CONTROL_TYPE_TEXTBOX_NUMBER:
                    metaDescriptor.Keyboard = Keyboard.Numeric;
                    break;
                case CONTROL_TYPE_TEXTBOX_PHONE:
                    metaDescriptor.Keyboard = Keyboard.Telephone;
                    break;
            }

            // An item without a question id is looked up under 0.
            if (_validationRules.TryGetValue(itemModel.questionId.GetValueOrDefault(), out IEnumerable<QuestionnaireItemValidationRule> rules) && rules != null)
            {
                foreach (QuestionnaireItemValidationRule rule in rules)
                {
                    if (rule is LengthBoundsValidationRule lengthBoundsRule)
                    {
                        // A length rule without a max gives Int32.MaxValue, which means no limit.
                        metaDescriptor.MaxLength = lengthBoundsRule.Data?.max ?? Int32.MaxValue;
                    }
                    else if (rule is DateBoundsValidationRule dateBoundsRule)
                    {
                        // A missing date bound becomes DateTime.MinValue or DateTime.MaxValue,
                        // leaving that side open.
                        metaDescriptor.MinDate = dateBoundsRule.Data?.min ?? DateTime.MinValue;
                        metaDescriptor.MaxDate = dateBoundsRule.Data?.max ?? DateTime.MaxValue;
                    }
                }
            }

            return metaDescriptor;
        }

        /// <summary>
        /// Flattens the items of all groups and keeps those with a question id. With the default
        /// false, every such item is returned; with true, only items of submittable control types
        /// are. Without groups the result is empty.
        /// </summary>
        private IEnumerable<QuestionnaireItemModel> ExtractItems(Boolean includeNonSubmittables = false)
        {
            return _questionnaire.groups?.SelectMany(x => x.items)?.Where(x => x.questionId.HasValue)?.Where(x => !includeNonSubmittables || (includeNonSubmittables && IsControlTypeSumbittable(x.controlType))) ?? Array.Empty<QuestionnaireItemModel>();
        }

        private IDictionary<Int32, IEnumerable<QuestionnaireItemValidationRule>> ExtractItemValidationRules()
        {
            // Only items with at least one rule get an entry. Two items with the same question id
            // make ToDictionary throw, and the constructor passes that exception on.
            return ExtractItems().Where(x => x.validationRules != null && x.validationRules.Count() > 0).ToDictionary(x => x.questionId.Value, x => x.validationRules.Select(v => CreateValidationRule(v)));
        }

        private void SetItemValues(QuestionnaireViewModel viewModel, IDictionary<Int32, String> itemValues)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException($"{nameof(viewModel)} cannot be null");
            }
            if (itemValues == null || itemValues.Count == 0)
            {
                return;
            }
            // Writes the provided answers over any defaults. Only items whose id appears in
            // itemValues are touched. An inverted checkbox shows checked for a stored "0", the
            // opposite of what FormatItemValue sends.
            foreach (QuestionnaireItemViewModel item in viewModel.Groups?.SelectMany(x => x.ItemSections)?.SelectMany(x => x.Items))
            {
                if (itemValues.TryGetValue(item.Id, out String itemValue))
                {
                    // Example: an inverted checkbox stored as "1", or as anything other than "0",
                    // gets a null Answer and so shows unchecked.
                    item.Answer = item.ControlType == CONTROL_TYPE_INVERTEDCHECKBOX ? (itemValue == "0" ? "1" : null) : itemValue;
                }
            }
        }

        /// <summary>
        /// Converts one answer into the string sent to the server, using the control type of the
        /// first model item with the same id. If no model item matches, the answer is returned
        /// unchanged.
        /// </summary>
        private String FormatItemValue(QuestionnaireItemViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException($"{nameof(viewModel)} cannot be null");
            }
            String value = viewModel.Answer;
            // Groups whose items are null are skipped in this lookup.
            QuestionnaireItemModel item = _questionnaire.groups?.Where(x => x.items != null).SelectMany(x => x.items).FirstOrDefault(x => x.questionId == viewModel.Id);
            if (item == null)
            {
                return value;
            }
            if (item.controlType == CONTROL_TYPE_CHECKBOX || item.controlType == CONTROL_TYPE_POP_UP)
            {
                // Only an answer of exactly "1" gives "1"; null, "0" or "true" all give "0". The
                // detour through Boolean strings doesn't change this.
                value = value == "1" ? Boolean.TrueString : Boolean.FalseString;
                value = Boolean.TrueString.Equals(value, StringComparison.InvariantCultureIgnoreCase) ? "1" : "0";
            }
            else if (item.controlType == CONTROL_TYPE_INVERTEDCHECKBOX)
            {
                // Reversed: an answer of "1" (checked) gives "0", and any other answer gives "1".
                // When "0" is loaded back, SetItemValues shows it as checked again.
                value = value == "1" ? Boolean.TrueString : Boolean.FalseString;
                value = Boolean.FalseString.Equals(value, StringComparison.InvariantCultureIgnoreCase) ? "1" : "0";
            }
            else if (item.controlType == CONTROL_TYPE_DATEPICKER || item.controlType == CONTROL_TYPE_DATETIMEPICKER)
            {
                // The answer is parsed with the current culture and sent as day.month.year with
                // the time part dropped. An empty answer, or one that doesn't parse, is sent as
                // null.
                if (DateTime.TryParse(value, out var date))
                {
                    value = date.ToString("dd.MM.yyyy");
                }
                else
                {
                    value = null;
                }
            }
            return value;
        }

        /// <summary>
        /// Builds groups, sections and items from the model, then overwrites default answers with
        /// itemValues, selects the first group and replays the household size change.
        /// excludeQuestionFields drops items by question id. configureReadOnlyQuestions applies
        /// each item's readOnly flag; without it every item is editable. The model's
        /// questionnaireId must have a value, because Value is read.
        /// </summary>
        public void PrepareViewModel(QuestionnaireViewModel viewModel, IDictionary<Int32, String> itemValues = null, IEnumerable<Int32> excludeQuestionFields = null, Boolean configureReadOnlyQuestions = false)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException($"{nameof(viewModel)} cannot be null");
            }

            viewModel.Helper = this;
            viewModel.Id = _questionnaire.questionnaireId.Value;
            viewModel.Name = _questionnaire.name;
            viewModel.Description = _questionnaire.description;
            
            viewModel.Groups = new List<QuestionnaireGroupViewModel>((_questionnaire.groups ?? Array.Empty<QuestionnaireGroupModel>())
             .Select(group =>
             new QuestionnaireGroupViewModel
             {
                 Name = group.title,
                 Description = group.description,
                 ItemSections = SetupGroupSections(group)
             }));

            // This runs after the groups exist because it writes into their items. Any answer
            // found here replaces the default chosen from the choices.
            SetItemValues(viewModel, itemValues);
            
            viewModel.CurrentGroup = viewModel.Groups?.FirstOrDefault();

            // AnswerChanged is replayed once so logic that depends on the prefilled household size
            // runs as if the user had edited it.
            if (viewModel.Items?.FirstOrDefault(x => x.Id == MemberProfile.HOUSEHOLD_SIZE_QUESTION_ID) is var numberOfMembersField && numberOfMembersField != null)
            {
                // The household size item may have been prefilled by SetItemValues, so
                // AnswerChanged is called once with that item.
                viewModel.AnswerChanged(numberOfMembersField);
            }

            // Turns one group's item list into sections, reading items in order. SECTION-BEGIN
            // opens a section, other items join the open one, and SECTION-END keeps the section
            // only if it holds items. Items before the first SECTION-BEGIN are dropped, and a
            // section with no SECTION-END is never added. Items between a SECTION-END and the next
            // SECTION-BEGIN still join the section just closed.
            List<QuestionnaireItemsSectionViewModel> SetupGroupSections(QuestionnaireGroupModel questionnaireGroupModel)
            {
                var query = (questionnaireGroupModel.items ?? Array.Empty<QuestionnaireItemModel>()).AsQueryable();
                // Items without a question id are compared as 0.
                if (excludeQuestionFields?.Count() > 0)
                    query = query.Where(x => !excludeQuestionFields.Contains(x.questionId ?? 0));
                var groupModelItems  = query.ToList();
                
                // A group with no SECTION-BEGIN marker is wrapped into a single section titled
                // with the group title.
                if (!groupModelItems.Any(x => x.controlType == CONTROL_TYPE_SECTION_BEGIN))
                {
                    groupModelItems.Insert(0, new QuestionnaireItemModel { controlType = CONTROL_TYPE_SECTION_BEGIN, question = questionnaireGroupModel.title });
                    groupModelItems.Add(new QuestionnaireItemModel { controlType = CONTROL_TYPE_SECTION_END });
                }

                var sections = new List<QuestionnaireItemsSectionViewModel>();
                QuestionnaireItemsSectionViewModel sectionViewModel = null;
                foreach (QuestionnaireItemModel itemModel in groupModelItems)
                {
                    if (itemModel.controlType == CONTROL_TYPE_SECTION_BEGIN)
                    {
                        sectionViewModel = new QuestionnaireItemsSectionViewModel(viewModel)
                        {
                            Name = itemModel.question?.Trim(),
                            Description = itemModel.description?.Trim(),
                            Items = new List<QuestionnaireItemViewModel>()
                        };

                        // The style is the text after "STYLE:" up to and including the next space.
                        // Example: the placeholder "STYLE:card SEQ:kids" gives "card ", with its
                        // trailing space.
                        if (itemModel.placeholder?.Contains("STYLE:") ?? false)
                        {
                            String style = itemModel.placeholder.Substring(itemModel.placeholder.IndexOf("STYLE:") + "STYLE:".Length);
                            style = style.Contains(" ") ? style.Substring(0, style.IndexOf(" ") + 1) : style;
                            sectionViewModel.Style = style;
                        }

                        if (itemModel.placeholder?.Contains("SEQ:") ?? false)
                        {
                            String sequenceKey = itemModel.placeholder.Substring(itemModel.placeholder.IndexOf("SEQ:") + "SEQ:".Length);
                            // The sequence key is cut the same way as the style, so it also keeps
                            // the space that follows it.
                            sequenceKey = sequenceKey.Contains(" ") ? sequenceKey.Substring(0, sequenceKey.IndexOf(" ")+1) : sequenceKey;
                            sectionViewModel.SequenceKey = sequenceKey;
                            // Zero-based position among the sections with the same key already
                            // kept in this group. Empty sections and sections without SECTION-END
                            // are not counted. Example: the third section keyed "kids" gets 2 if
                            // the first two were kept.
                            sectionViewModel.SequenceOrdinal = sections.Where(x => x.SequenceKey == sequenceKey).Count();
                        }
                    }
                    else if (sectionViewModel != null)
                    {
                        if (itemModel.controlType == CONTROL_TYPE_SECTION_END)
                        {
                            if (sectionViewModel.Items.Count > 0)
                            {
                                sections.Add(sectionViewModel);
                            }
                        }
                        else
                        {
                            // Every item that isn't a section marker must have a question id,
                            // because Value is read here.
                            sectionViewModel.Items.Add(new QuestionnaireItemViewModel(viewModel)
                            {
                                Id = itemModel.questionId.Value,
                                Name = itemModel.question?.Trim(),
                                Description = itemModel.description?.Trim(),
                                Placeholder = itemModel.placeholder?.Trim() ?? itemModel.question?.Trim(),
                                ControlSize = itemModel.controlSize,
                                ControlType = itemModel.controlType,
                                Choices = itemModel.choices?.ToList(),
                                MetaDescriptor = CreateMetaDescriptor(itemModel),
                                Answer = (itemValues?.Count ?? 0) == 0 ? itemModel.choices?.FirstOrDefault(x => x.isDefault ?? false)?.value : null,
                                IsReadOnly = (configureReadOnlyQuestions) ? itemModel.readOnly ?? false : false
                            });
                        }
                    }
                }
                return sections;
            }
        }

        /// <summary>
        /// Returns the formatted answers of view model items whose model control type is
        /// submittable. Items whose id isn't in the model are left out, as are layout types and the
        /// confirmation item. Either value of includeNonSubmittables leaves only submittable items,
        /// because the filter below checks the type again. Two view model items with the same id
        /// make ToDictionary throw.
        /// </summary>
        public Dictionary<Int32, String> ExtractItemValues(IEnumerable<QuestionnaireItemViewModel> questionnaireItemViewModels, Boolean includeNonSubmittables = false)
        {
            Dictionary<Int32, String> controlTypesByQuestionId = ExtractItems(includeNonSubmittables).Where(x => x.questionId.HasValue).ToDictionary(x => x.questionId.Value, x => x.controlType);
            return (questionnaireItemViewModels ?? Array.Empty<QuestionnaireItemViewModel>()).Where(x =>
            {
                controlTypesByQuestionId.TryGetValue(x.Id, out String controlType);
                return IsControlTypeSumbittable(controlType);
            }).ToDictionary(x => x.Id, x => FormatItemValue(x));
        }

        public Dictionary<Int32, String> ExtractItemValues(QuestionnaireGroupViewModel questionnaireGroupViewModel, Boolean includeNonSubmittables = false)
        {
            // Flattens the group's sections into items. A null group gives an empty dictionary.
            return ExtractItemValues(questionnaireGroupViewModel?.ItemSections?.SelectMany(x => x.Items), includeNonSubmittables);
        }

        public Dictionary<Int32, String> ExtractItemValues(QuestionnaireViewModel questionnaireViewModel, Boolean includeNonSubmittables = false)
        {
            // Flattens every group and section into items. A null view model gives an empty
            // dictionary.
            return ExtractItemValues(questionnaireViewModel?.Groups?.SelectMany(x => x.ItemSections)?.SelectMany(x => x.Items), includeNonSubmittables);
        }
        
        /// <summary>
        /// Validates every item and returns each failing item's first message by id. If every item
        /// passes, it returns null rather than an empty dictionary. itemValues holds the answers by
        /// id that the cross-item rules read.
        /// </summary>
        public IDictionary<Int32, String> Validate(QuestionnaireViewModel viewModel, IDictionary<Int32, String> itemValues)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException($"{nameof(viewModel)} cannot be null");
            }
            Dictionary<Int32, String> validationMessages = new Dictionary<Int32, String>();
            foreach (QuestionnaireItemViewModel itemViewModel in viewModel.Groups?.SelectMany(x => x.ItemSections)?.SelectMany(x => x.Items))
            {
                String validationMessage = Validate(itemViewModel, itemValues);
                if (!String.IsNullOrEmpty(validationMessage))
                {
                    // Two items with the same id would make Add throw.
                    validationMessages.Add(itemViewModel.Id, validationMessage);
                }
            }
            return validationMessages.Count > 0 ? validationMessages : null;
        }

        /// <summary>
        /// Returns the first failing rule's message, or null. Rules are sorted by Priority, and
        /// ties keep their declared order because OrderBy is stable. Example for the confirmation
        /// item with the password "abc": an empty answer fails REQUIREDWITH first, while "abd"
        /// passes it and then fails LOCAL_CONFRIM.
        /// </summary>
        public String Validate(QuestionnaireItemViewModel viewModel, IDictionary<Int32, String> itemValues)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException($"{nameof(viewModel)} cannot be null");
            }
            if (_validationRules.TryGetValue(viewModel.Id, out IEnumerable<QuestionnaireItemValidationRule> rules) && rules != null)
            {
                foreach (QuestionnaireItemValidationRule rule in rules.OrderBy(x => x.Priority))
                {
                    if (!rule.Validate(viewModel.Answer, itemValues))
                    {
                        return rule.Message;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Copies server errors onto items: each answer with a question id supplies its status name
        /// as that item's message. The first item with a message, in group and section order,
        /// becomes CurrentGroup's source and gives its UniqueId as ElementHandleClassId; with no
        /// match, that stays null. Items without a server message keep any message they had.
        /// </summary>
        public void ParseValidationMessages(QuestionnaireViewModel questionnaireViewModel, ChangeValidationErrorModel changeValidationErrorModel)
        {
            // Duplicate question ids in the server answers make ToDictionary throw.
            Dictionary<Int32, String> validationMessages = changeValidationErrorModel?.applicationFormAnswers?.Where(x => x.questionId != null)?.ToDictionary(x => x.questionId.Value, x => x.status.name) ?? new Dictionary<int, string>();
            questionnaireViewModel.ElementHandleClassId = null;

            String elementHandleClassId = null;

            foreach (QuestionnaireGroupViewModel itemGroupViewModel in questionnaireViewModel?.Groups ?? new List<QuestionnaireGroupViewModel>())
            {
                IEnumerable<QuestionnaireItemViewModel> itemViewModels = itemGroupViewModel.ItemSections?.SelectMany(x => x.Items);
                if (itemViewModels != null && itemViewModels.Count() > 0)
                {
                    foreach (QuestionnaireItemViewModel itemViewModel in itemViewModels)
                    {
                        if (validationMessages.TryGetValue(itemViewModel.Id, out string validationMessage))
                        {
                            itemViewModel.AnswerValidationMessage = validationMessage;

                            // Only the first matching item sets the handle and the current group.
                            // Later matches just get their message.
                            if (String.IsNullOrEmpty(elementHandleClassId))
                            {
                                questionnaireViewModel.CurrentGroup = itemGroupViewModel;
                                elementHandleClassId = itemViewModel.UniqueId;
                            }
                        }
                    }
                }
            }

            questionnaireViewModel.ElementHandleClassId = elementHandleClassId;
        }

        /// <summary>
        /// Returns a fixed questionnaire id for each runtime platform, and 0 on any platform other
        /// than Android and iOS.
        /// </summary>
        public static Int32 GetRegistrationQuestionnaireId()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                return 108;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                return 109;
            }
            else
            {
                return 0;
            }
        }
    }
}
