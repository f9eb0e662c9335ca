using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/*
 * This file serves as a XML-serialization helper. Its role is to serialize ad deserialize 
 * classes, structs and other data types into a XML and visa versa
 *
 * DO NOT CHANGE THIS FILE AT ALL! IT CAN DAMAGE SERIALIZED/DESERIALIZED DATA
 */

namespace FenriZo
{
    public class XMLSerializeHelper
    {

        /// <summary>
        /// Serialize class or struct into a XML
        /// </summary>
        /// <typeparam name="T">Type of the class or struct</typeparam>
        /// <param name="ObjectToSerialize">Class or struct instance</param>
        /// <returns>the class or instance converted to XML</returns>
        public static string XMLSerialize<T>(T ObjectToSerialize)
        {
            using (var memoryStream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(memoryStream, ObjectToSerialize);

                return Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Deserialize XML back to an instance of the class or struct
        /// </summary>
        /// <typeparam name="T">Type of the class or struct</typeparam>
        /// <param name="XMLStringToDeserialize">XML with serialized data</param>
        /// <returns>An instance of de-serialized class or stuct</returns>
        public static T XMLDeserialize<T>(string XMLStringToDeserialize)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(XMLStringToDeserialize)))
                using (var xmlReader = XmlReader.Create(memoryStream, settings))
                {
                    return (T)deserializer.Deserialize(xmlReader);
                }
            }
            catch(Exception)
            {
                return default(T);
            }

        }

        //----------- COM interop
        public string iXMLSerialize<T>(T ObjectToSerialize)
        {
            return XMLSerialize<T>(ObjectToSerialize);
        }

        public T iXMLDeserialize<T>(string XMLStringToDeserialize)
        {
            return XMLDeserialize<T>(XMLStringToDeserialize);
        }

    }
}
