/*
 * Lets Json.NET rebuild the right CharacterReport subclass from JSON, so a list of reports keeps
 * each citation's Amount and PaidAt. ReadJson loads the whole object, reads its type name, creates
 * a matching instance and fills it from the same JSON. Serializing is left to Json.NET's default
 * writer, because CanWrite is false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solvario.Fivem.Framework.Models;
using System;

namespace Solvario.Fivem.Framework.Models
{
    /// <summary>
    /// This handles the deserialzation of JSON content into the CharacterReport derivative (CharacterArrest, CharacterCitation, CharacterWarning) based on the set type property.
    /// </summary>
    public class CharacterReportConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(CharacterReport).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// A null token is read past and gives null, so a null report inside an array does not
        /// leave the reader stuck on that token.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                JToken.Load(reader);
                return null;
            }

            JObject jo = JObject.Load(reader);

            CharacterReport report;

            // The lookup is case-sensitive. A lowercase "type" wins when both spellings exist, and
            // a missing key gives null, which falls to the default case.
            string typeKey = jo.ContainsKey("type") ? "type" : "Type";

            // Names must match exactly. For example, "CharacterCitation" builds a
            // CharacterCitation, while "charactercitation" or a missing type builds a plain
            // CharacterReport.
            switch (jo[typeKey]?.ToString())
            {
                case "CharacterArrest":
                    report = new CharacterArrest();
                    break;
                case "CharacterCitation":
                    report = new CharacterCitation();
                    break;
                case "CharacterWarning":
                    report = new CharacterWarning();
                    break;
                default:
                    report = new CharacterReport();
                    break;

            }

            // Populate copies every JSON property onto the instance chosen above, so subclass-only
            // fields such as Amount are filled as well.
            serializer.Populate(jo.CreateReader(), report);

            return report;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
