/*
 * Converts TType objects to and from JSON text with DataContractJsonSerializer. It works through a
 * memory stream and turns bytes into text and back with Encoding.Default in both directions.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace NorroTec.Core.Base
{
    public static class JSONSerializer<TType> where TType : class
    {
        public static string Serialize(TType instance)
        {
            var serializer = new DataContractJsonSerializer(typeof(TType));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, instance);
                return Encoding.Default.GetString(stream.ToArray());
            }
        }

        public static TType DeSerialize(string json)
        {
            using (var stream = new MemoryStream(Encoding.Default.GetBytes(json)))
            {
                // The as cast yields null when the result is not a TType.
                return new DataContractJsonSerializer(typeof(TType)).ReadObject(stream) as TType;
            }
        }
    }
}
