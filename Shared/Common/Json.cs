/*
 * Wraps Newtonsoft.Json with one shared settings object so that parsing and serializing never
 * throw to the caller. Parse and ParseStruct turn blank input or any deserialization exception
 * into null or a default struct, and Stringify returns null for null input or a failed write.
 * Callers must check the result rather than catch, and each failure is written to the CitizenFX
 * debug output with its message and stack trace.
 */
using CitizenFX.Core;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;

namespace Solvario.Fivem.Common
{
    public static class Json
    {
        /// <summary>
        /// Ignore skips a property whose value loops back to an object already being written, such
        /// as a Vehicle's Character holding that Vehicle. MaxDepth caps nesting while reading, and
        /// deeper input throws and is caught below.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MaxDepth = 128,
        };

        /// <summary>
        /// Parses JSON.
        /// </summary>
        public static T Parse<T>(string json) where T : class
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (Exception e)
            {
                Debug.WriteLine(json);
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Helper that parses a JSON string into a Struct.
        /// </summary>
        public static T ParseStruct<T>(string json) where T : struct
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                // A struct cannot be null, so blank or failed input gives default(T), which looks
                // the same as a genuine all-default value.
                return new T();
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json, Settings);
            }
            catch (Exception e)
            {
                Debug.WriteLine(json);
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);

                return new T();
            }
        }

        public static string Stringify(object data)
        {
            if(data is null)
            {
                return null;
            }

            try
            {

                return JsonConvert.SerializeObject(data, Settings);
            }
            catch (Exception ex) 
            {
                Debug.WriteLine(ex.Message);
                Debug.WriteLine(ex.StackTrace);

                return null;
            }
        }

    }
}
