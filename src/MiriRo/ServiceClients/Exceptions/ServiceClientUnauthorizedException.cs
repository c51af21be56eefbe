/*
 * Separate exception type carrying an ErrorModel, catchable apart from the other service-client
 * exceptions; both constructors forward the message, optional inner exception and model to the
 * base unchanged.
 */
using System;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients.Exceptions
{
    public class ServiceClientUnauthorizedException : ServiceClientExceptionBase<ErrorModel>
    {
        public ServiceClientUnauthorizedException(string message, Exception innerException, ErrorModel errorMessage)
                : base(message, innerException, errorMessage)
        {
        }

        public ServiceClientUnauthorizedException(string message, ErrorModel errorMessage)
                : base(message, errorMessage)
        {
        }
    }
}
