using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace FenriZo.TLLInterface
{
    /// <summary>
    /// JSON serialization helper honouring the data contract names
    /// </summary>
    public class JsonHelper
    {
        /// <summary>
        /// Deserialize JSON into an instance of T
        /// </summary>
        public static T JsonDeserialize<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
