using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace NorroTec.Core.Base
{
    /// <summary>
    /// Клаасс сэриализации и десэриализации json'ов
    /// </summary>
    /// <typeparam name="TType"></typeparam>
    public static class JSONSerializer<TType> where TType : class
    {
        /// <example>
        /// // Usage
        /// Person newPerson = new Person(0, "James", "Chicago");  
        /// // New instance 
        /// string jsonString = JSONSerializer&lt;Person>.Serialize(newPerson);  
        /// // Here newPerson instance is serialized to jsonString.
        /// </example>  
        /// <summary>
        /// Serialize TType instance to Json string.
        /// </summary>
        /// <param name="instance">JSON TType instance</param>
        /// <returns>Serialized string</returns>
        public static string Serialize(TType instance)
        {
            // DataContractJsonSerializer honours DataContract and DataMember attributes, so member
            // names in the JSON follow them.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TType));

            using (MemoryStream memoryStream = new MemoryStream())
            {
                serializer.WriteObject(memoryStream, instance);
                // The serializer writes UTF-8, yet Encoding.Default decodes it here, so non-ASCII
                // text comes out right only where the default encoding is UTF-8.
                return Encoding.Default.GetString(memoryStream.ToArray());
            }
        }

        /// <example>
        /// // Usage
        /// string jsonString = @"{""ID"":0,""Name"":""James"",""City"":""Chicago""}";  
        /// // JSON string 
        /// Person newPerson = JSONSerializer&lt;Person>.DeSerialize(jsonString);  
        /// // Here jsonString is converted to newPerson instance containing ID=0, Name=James and City=Chicago.
        /// </example>  
        /// <summary>
        /// DeSerialize Json String to TType instance.
        /// </summary>
        /// <param name="json">JSON string</param>
        /// <returns>TType instance</returns>
        public static TType DeSerialize(string json)
        {
            // UTF8Encoding.Default is the static Encoding.Default, not UTF-8 as the name suggests;
            // a null json throws before any parsing.
            using (MemoryStream memoryStream = new MemoryStream(UTF8Encoding.Default.GetBytes(json)))
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TType));
                // The as cast yields null instead of throwing if the object read is not a TType.
                return serializer.ReadObject(memoryStream) as TType;
            }
        }
    }
}
