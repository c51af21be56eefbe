/*
 * Plain pair of a string code and a name.
 */
namespace MiriRo.ServiceClients.Models
{
    public class TypeModel
    {
        public string code { get; set; }

        public string name { get; set; }

    }


}
