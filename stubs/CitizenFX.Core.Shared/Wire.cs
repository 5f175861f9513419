// Stands in for the runtime's msgpack event serialization: values crossing resources and sides are
// serialized, so objects arrive as ExpandoObject, arrays and lists as List<object>, enums as numbers,
// whole numbers as int (long when large), fractional ones as double; each handler parameter gets the
// value converted to its declared type. Function references become CallbackDelegates.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CitizenFX.Core.StandIn;

namespace CitizenFX.Core
{
    internal static class Wire
    {
        const string FnRef = "__cfx_functionReference";

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new DelegateConverter() },
        };
        static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        /// <summary>
        /// A byte[] is sent as a base64 string, so a handler that takes object or dynamic receives
        /// a string where the runtime's msgpack would deliver the bytes. A byte[] parameter still
        /// gets the bytes back through Convert.
        /// </summary>
        public static string Pack(params object[] args) => JsonConvert.SerializeObject(args ?? new object[0], Settings);

        public static List<object> Unpack(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return new List<object>();
            var t = Parse(json);
            return t is JArray a ? (List<object>)ToRaw(a) : new List<object> { ToRaw(t) };
        }

        public static JToken Parse(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.ReadFrom(reader);
        }

        /// <summary>A value as it arrives after crossing the wire.</summary>
        public static object Raw(object value) => value == null ? null : ToRaw(JToken.FromObject(value, Serializer));
        public static string PackOne(object value) => JsonConvert.SerializeObject(value, Settings);
        public static object UnpackOne(string json) => json == null ? null : ToRaw(Parse(json));

        public static object ToRaw(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var o = (JObject)t;
                    if (o[FnRef] != null) return Runtime.Instance.RefDelegate((int)o[FnRef], (string)o["owner"]);
                    var e = new ExpandoObject();
                    var d = (IDictionary<string, object>)e;
                    foreach (var p in o.Properties()) d[p.Name] = ToRaw(p.Value);
                    return e;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var i in (JArray)t) l.Add(ToRaw(i));
                    return l;
                case JTokenType.Integer:
                    var v = ((JValue)t).Value;
                    if (v is long n) return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
                    return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case JTokenType.Float: return (double)t;
                case JTokenType.String: return (string)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Null: case JTokenType.Undefined: return null;
                default: return ((JValue)t).Value;
            }
        }

        /// <summary>Converts a raw value to a handler parameter's declared type.</summary>
        public static object Convert(object raw, Type type)
        {
            if (type == typeof(object)) return raw;
            if (raw == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(raw)) return raw;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return Convert(raw, under);
            if (type.IsEnum) return Enum.ToObject(type, System.Convert.ToInt64(raw, CultureInfo.InvariantCulture));
            if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
            if (raw is CallbackDelegate cb && typeof(Delegate).IsAssignableFrom(type)) return Adapt(cb, type);
            return JToken.FromObject(raw, Serializer).ToObject(type, Serializer);
        }

        static Delegate Adapt(CallbackDelegate cb, Type type)
        {
            var invoke = type.GetMethod("Invoke");
            var ps = invoke.GetParameters();
            var exprs = new List<System.Linq.Expressions.ParameterExpression>();
            foreach (var p in ps) exprs.Add(System.Linq.Expressions.Expression.Parameter(p.ParameterType, p.Name));
            var arr = System.Linq.Expressions.Expression.NewArrayInit(typeof(object),
                exprs.ConvertAll(x => (System.Linq.Expressions.Expression)System.Linq.Expressions.Expression.Convert(x, typeof(object))));
            System.Linq.Expressions.Expression body = System.Linq.Expressions.Expression.Invoke(System.Linq.Expressions.Expression.Constant(cb), arr);
            if (invoke.ReturnType == typeof(void)) body = System.Linq.Expressions.Expression.Block(typeof(void), body);
            else body = System.Linq.Expressions.Expression.Convert(body, invoke.ReturnType);
            return System.Linq.Expressions.Expression.Lambda(type, body, exprs).Compile();
        }

        sealed class DelegateConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Delegate).IsAssignableFrom(t);
            public override bool CanRead => false;
            public override object ReadJson(JsonReader r, Type t, object e, JsonSerializer s) => throw new NotSupportedException();
            public override void WriteJson(JsonWriter w, object value, JsonSerializer s)
            {
                w.WriteStartObject();
                w.WritePropertyName(FnRef);
                w.WriteValue(Runtime.Instance.AddRef((Delegate)value));
                w.WritePropertyName("owner");
                w.WriteValue(Runtime.Instance.Bridge.Owner);
                w.WriteEndObject();
            }
        }
    }
}
