/*
 * Generic exception that passes a message, an optional inner exception and an error payload of
 * type T to ServiceClientExceptionBase; T needs a parameterless constructor.
 */
namespace MiriRo.ServiceClients.Exceptions
{
    public class ServiceClientBadRequestException<T> : ServiceClientExceptionBase<T> where T: new()
    {
        public ServiceClientBadRequestException(string message, System.Exception innerException, T errorMessage) : base(message, innerException, errorMessage) { }
        public ServiceClientBadRequestException(string message, T errorMessage) : base(message, errorMessage) { }

    }
}
