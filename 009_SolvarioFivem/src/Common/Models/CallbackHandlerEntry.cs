using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;

namespace Solvario.Fivem.Common.Models
{
    public class CallbackHandlerEntry
    {
        private readonly HashSet<Delegate> _callbacks = new HashSet<Delegate>();

        public static CallbackHandlerEntry operator +(CallbackHandlerEntry entry, Delegate action)
        {
            entry._callbacks.Add(action);
            return entry;
        }

        public static CallbackHandlerEntry operator -(CallbackHandlerEntry entry, Delegate action)
        {
            entry._callbacks.Remove(action);
            return entry;
        }

        public void Destroy()
        {
            _callbacks.Clear();
        }

        public async Task Invoke(params object[] args)
        {
            foreach (var func in _callbacks.ToArray())
            {
                try
                {
                    var returnValue = func.DynamicInvoke(args);
                    if (returnValue != null)
                        if (returnValue is Task task)
                            await task;
                }
                catch (Exception ex)
                {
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
