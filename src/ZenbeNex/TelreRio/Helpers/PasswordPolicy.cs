/*
 * Checks a candidate password against fixed minimums for length, upper- and lower-case letters and
 * digits, through one lazily created shared instance. Validate stops at the first rule that fails.
 */
using System;
using System.Linq;

namespace ZenbeNex.TelreRio.Helpers
{
    public class PasswordPolicy
    {
        private static PasswordPolicy _instance;

        public int MinLength { get; } = 8;

        public int MinLettersUpper { get; } = 1;

        public int MinLettersLower { get; } = 1;

        public int MinNumbers { get; } = 1;

        private PasswordPolicy() { }

        public static PasswordPolicy Instance => _instance ?? (_instance = new PasswordPolicy());

        public bool Validate(string value)
        {
            return ValidateMinLength(value)
                && ValidateMinLettersUpper(value)
                && ValidateMinLettersLower(value)
                && ValidateMinNumbers(value);
        }

        public bool ValidateMinLength(string value)
        {
            // A null password is treated as empty, so it fails here rather than throwing; every
            // check below does the same.
            return (value ?? string.Empty).Length >= MinLength;
        }

        public bool ValidateMinLettersUpper(string value)
        {
            return (value ?? string.Empty).Where(c => Char.IsLetter(c) && Char.IsUpper(c)).Count() >= MinLettersUpper;
        }

        public bool ValidateMinLettersLower(string value)
        {
            return (value ?? string.Empty).Where(c => Char.IsLetter(c) && Char.IsLower(c)).Count() >= MinLettersLower;
        }

        public bool ValidateMinNumbers(string value)
        {
            // Char.IsNumber accepts any Unicode numeric character, such as fractions or
            // superscript digits, not only 0 to 9.
            return (value ?? string.Empty).Where(c => Char.IsNumber(c)).Count() >= MinNumbers;
        }
    }
}
