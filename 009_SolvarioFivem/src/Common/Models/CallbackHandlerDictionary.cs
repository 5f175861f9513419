using System;
using System.Collections.Generic;

namespace Solvario.Fivem.Common.Models
{
    public class CallbackHandlerDictionary : Dictionary<string, CallbackHandlerEntry>
    {
        public new CallbackHandlerEntry this[string key]
        {
            get
            {
                key = key.ToLower();

                if (ContainsKey(key)) return base[key];

                var entry = new CallbackHandlerEntry();
                Add(key, entry);
                return entry;
            }
            set { }
        }
    }
}
