using CitizenFX.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Solvario.Fivem.Common.Models
{
    /// <summary>
    /// Keys are lowercased on read, so the same name with different case maps to one entry.
    /// </summary>
    public class CallbackHandlerDictionary : Dictionary<string, CallbackHandlerEntry>
    {
        public new CallbackHandlerEntry this[string key]
        {
            get
            {
                // Pass everything through lowercase
                key = key.ToLower();

                // Entries added through the base Add method without lowercasing cannot be reached
                // by a mixed-case lookup.
                if (this.ContainsKey(key))
                {
                    return base[key];
                }
                else
                {
                    // Reading a missing key creates and stores an empty entry, so `dict[name] +=
                    // cb` works on first use.
                    var entry = new CallbackHandlerEntry();
                    Add(key, entry);
                    return entry;
                }
            }
            // The setter ignores the value. `dict[k] += cb` still works because the + operator
            // changes the entry the getter returned.
            set { }
        }

        /// <summary>
        /// Calls the callbacks stored under id once with the value, then forgets them; an id with
        /// no entry is passed over.
        /// </summary>
        public async Task Complete(string id, object value)
        {
            id = id.ToLower();
            if (!ContainsKey(id))
            {
                return;
            }

            var entry = base[id];
            Remove(id);
            await entry.Invoke(value);
            entry.Destroy();
        }
    }

    public class CallbackHandlerEntry
    {
        /// <summary>
        /// A HashSet means adding the same delegate twice registers it only once.
        /// </summary>
        private readonly HashSet<System.Delegate> _callbacks = new HashSet<System.Delegate>();

        public static CallbackHandlerEntry operator +(CallbackHandlerEntry entry, System.Delegate action)
        {
            entry._callbacks.Add(action);
            return entry;
        }

        public static CallbackHandlerEntry operator -(CallbackHandlerEntry entry, System.Delegate action)
        {
            entry._callbacks.Remove(action);
            return entry;
        }

        /// <summary>
        /// Cleans all callbacks
        /// </summary>
        public void Destroy()
        {
            _callbacks.Clear();
        }

        /// <summary>
        /// Converts each argument to the type of the delegate's parameter at its place.
        /// </summary>
        private static object[] ConvertArgs(System.Delegate callback, object[] args)
        {
            var parameters = callback.Method.GetParameters();
            return args.Select((arg, i) => i < parameters.Length ? ConvertArg(arg, parameters[i].ParameterType) : arg).ToArray();
        }

        private static object ConvertArg(object arg, System.Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg))
            {
                return arg;
            }

            if (type == typeof(string))
            {
                return arg is System.IConvertible ? arg.ToString() : Json.Stringify(arg);
            }

            return Newtonsoft.Json.Linq.JToken.FromObject(arg).ToObject(type);
        }

        /// <summary>
        /// Handles the callback
        /// </summary>
        /// <param name="args"></param>
        public async Task Invoke(params dynamic[] args)
        {
            // A snapshot is taken, so callbacks may add or remove handlers while the loop runs.
            foreach (var callback in _callbacks.ToArray())
            {
                try
                {
                    // The args are converted to each delegate's parameter types, as they arrive
                    // serialized; one that can't be converted throws and the error is only logged.
                    object result = callback.DynamicInvoke(ConvertArgs(callback, args));
                    if (result != null)
                    {
                        if (result is Task)
                        {
                            // Async callbacks are awaited one after another, so later handlers
                            // wait for earlier ones.
                            await (result as Task);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // An error is logged and the loop moves on, so one failing callback does not
                    // stop the others.
                    Debug.WriteLine("Error from Common.");
                    Debug.WriteLine(ex.Message);
                    Debug.WriteLine(ex.StackTrace);

                    if (ex.InnerException != null)
                    {
                        Debug.WriteLine("\n\nInner Error from Common.");
                        Debug.WriteLine(ex.InnerException.Message);
                        Debug.WriteLine(ex.InnerException.StackTrace);
                    }
                }
            }
        }
    }
}
