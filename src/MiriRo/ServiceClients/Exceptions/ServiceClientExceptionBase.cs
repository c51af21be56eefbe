/*
 * Generic base for service-client exceptions that pairs the usual message and optional inner
 * exception with a typed payload of T, set at construction and replaceable later through
 * ErrorMessage.
 */
using System;

namespace MiriRo.ServiceClients.Exceptions
{
    public abstract class ServiceClientExceptionBase<T> : Exception where T : new()
    {
        public T ErrorMessage { get; set; }

        public ServiceClientExceptionBase(string message, Exception innerException, T errorMessage)
                : base(message, innerException)
        {
            ErrorMessage = errorMessage;
        }

        public ServiceClientExceptionBase(string message, T errorMessage)
                : base(message)
        {
            ErrorMessage = errorMessage;
        }
    }
}
