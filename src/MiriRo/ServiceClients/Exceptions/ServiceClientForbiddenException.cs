/*
 * Separate exception type over the ErrorModel payload base, so callers can catch this case on its
 * own; both constructors only forward their arguments, and the base stores the model.
 */
using System;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients.Exceptions
{
    public class ServiceClientForbiddenException : ServiceClientExceptionBase<ErrorModel>
    {
        public ServiceClientForbiddenException(string message, Exception innerException, ErrorModel errorMessage)
                : base(message, innerException, errorMessage)
        {
        }

        public ServiceClientForbiddenException(string message, ErrorModel errorMessage)
                : base(message, errorMessage)
        {
        }
    }
}
