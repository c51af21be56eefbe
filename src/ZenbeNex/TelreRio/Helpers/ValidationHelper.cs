using System.Linq;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Validators for form values. Each returns the message to show, or null when the value is
    /// valid.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Member card codes are this many digits; BaseTheme's CardCodeLength resource, which
        /// limits the card code entry, is this constant.
        /// </summary>
        public const int CARD_CODE_LENGTH = 14;

        /// <summary>
        /// An empty card code passes unless it is required; any other value must be exactly
        /// CARD_CODE_LENGTH digits.
        /// </summary>
        public static string ValidateCardCode(string value, bool required)
        {
            if (string.IsNullOrEmpty(value))
            {
                return required ? "Upišite broj kartice" : null;
            }

            if (value.Length != CARD_CODE_LENGTH || !value.All(c => c >= '0' && c <= '9'))
            {
                return $"Broj kartice mora imati {CARD_CODE_LENGTH} znamenki";
            }

            return null;
        }

        /// <summary>
        /// A required password is a new one: it must be given and meet the password policy that
        /// PasswordPolicyView shows. A password that is not required is an existing one, so it is
        /// left to the server, even when empty.
        /// </summary>
        public static string ValidatePassword(string value, bool required)
        {
            if (!required)
            {
                return null;
            }

            if (string.IsNullOrEmpty(value))
            {
                return "Upišite lozinku";
            }

            if (!PasswordPolicy.Instance.Validate(value))
            {
                return "Lozinka ne zadovoljava sigurnosne standarde";
            }

            return null;
        }

        /// <summary>
        /// Null, an empty string or whitespace fails with the given message.
        /// </summary>
        public static string ValidateAsRequired<T>(T value, string message)
        {
            if (value == null || (value is string text && string.IsNullOrWhiteSpace(text)))
            {
                return message;
            }

            return null;
        }
    }
}
