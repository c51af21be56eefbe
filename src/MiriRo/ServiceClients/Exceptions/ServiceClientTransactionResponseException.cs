/*
 * Exception whose payload is a TransactionResponseModel rather than an ErrorModel, so a handler
 * reads transaction response data from ErrorMessage; both constructors only forward their
 * arguments to the base.
 */
using System;
using MiriRo.ServiceClients.Models;

namespace MiriRo.ServiceClients.Exceptions
{
    public class ServiceClientTransactionResponseException : ServiceClientExceptionBase<TransactionResponseModel>
    {
        public ServiceClientTransactionResponseException(string message, Exception innerException, TransactionResponseModel errorMessage)
                : base(message, innerException, errorMessage)
        {
        }

        public ServiceClientTransactionResponseException(string message, TransactionResponseModel errorMessage)
                : base(message, errorMessage)
        {
        }
    }
}
