using System;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// A form value with its validation message. The validator returns the error message, or null
    /// when the value is valid; nothing is checked until Validate is called.
    /// </summary>
    public class ValidatableObject<T> : ObservableObject
    {
        private readonly Func<T, string> _validator;
        private T _value;
        private string _message;
        private bool _isValid;

        public ValidatableObject(Func<T, string> validator)
        {
            _validator = validator;
        }

        public T Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// False until the first Validate, then the result of the latest one.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            private set => SetProperty(ref _isValid, value);
        }

        public bool Validate()
        {
            Message = _validator?.Invoke(Value);
            IsValid = string.IsNullOrEmpty(Message);

            return IsValid;
        }
    }
}
