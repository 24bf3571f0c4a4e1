/*
 * Converts between objects and UTF-8 JSON text with DataContractJsonSerializer. Each method writes
 * to or reads from its own in-memory stream, and the types involved must be ones that serializer
 * can handle.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Collections.Generic;
using System.Text.Json;

namespace zentaLio.application.minezo
{
    public static class JsonUtil
    {
        /// <summary>オブジェクトをJSON文字列にシリアライズ</summary>
        public static string Serialize(object obj)
        {
            using (var ms = new MemoryStream())
            {
                // The runtime type of obj is used, so a derived instance is written with its own
                // members. A null obj throws NullReferenceException here.
                var serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>JSON文字列をオブジェクトにデシリアライズ</summary>
        public static T Deserialize<T>(string jsonString)
        {
            // The text is encoded to UTF-8 bytes, matching the encoding Serialize uses to decode
            // its output.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(ms);
            }
        }

        /// <summary>
        /// JSON配列をリストに変換（MAUI互換）
        /// </summary>
        public static List<T> DeserializeList<T>(string jsonString)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
            {
                var serializer = new DataContractJsonSerializer(typeof(List<T>));
                return (List<T>)serializer.ReadObject(ms);
            }
        }
    }
}
