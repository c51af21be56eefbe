/*
 * Wraps an ErrorModel payload in an exception; both constructors pass the model to the base class,
 * which stores it in ErrorMessage, and the inner-exception overload also keeps the causing
 * failure.
 */
using System;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients.Exceptions
{
    public class ServiceClientErrorMessageException : ServiceClientExceptionBase<ErrorModel>
    {
        public ServiceClientErrorMessageException(string message, Exception innerException, ErrorModel errorMessage)
                : base(message, innerException, errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public ServiceClientErrorMessageException(string message, ErrorModel errorMessage)
                : base(message, errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
