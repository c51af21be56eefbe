/*
 * Reads the service's configuration parameters as a sequence of key-value models.
 */
using MiriRo.ServiceClients.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiriRo.ServiceClients
{
    public interface IConfigServicesClient
    {
        Task<IEnumerable<KeyValueModel>> GetConfigurationParameters();
    }
}
