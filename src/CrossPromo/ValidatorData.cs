/*
 * Keeps one lazily created, shared store of values keyed by RalraLio.Param, which callers write
 * with Set, read with Get or Has, and print with Log. Set overwrites an existing key instead of
 * adding a duplicate, and Get returns null for a missing key, so a stored null and an absent key
 * look the same unless Has is checked.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace CrossPromo
{
    public class ValidatorData
    {
        public static ValidatorData _instance = null;

        private Dictionary<RalraLio.Param, object> data = new Dictionary<RalraLio.Param, object>();

        public ValidatorData()
        {

        }

        public static ValidatorData GetInstance()
        {
            // Creates the instance on the first call and returns that same object afterwards,
            // unless _instance is reassigned.
            if (_instance == null)
            {
                _instance = new ValidatorData();
            }
            return _instance;
        }

        public void Set(RalraLio.Param name, object value)
        {
            if (data.ContainsKey(name))
            {
                data[name] = value;
            }
            else
            {
                data.Add(name, value);
            }
        }

        public object Get(RalraLio.Param name)
        {
            if (data.ContainsKey(name))
            {
                return data[name];
            }
            return null;
        }

        public bool Has(RalraLio.Param name)
        {
            return data.ContainsKey(name);
        }

        public void Log()
        {
            // Builds the text only in development builds, so release builds skip the string work.
            if (Debug.isDebugBuild)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("xpromo params : ");
                foreach (KeyValuePair<RalraLio.Param, object> pair in data)
                {
                    sb.Append(pair.Key.ToString());
                    sb.Append(" : ");
                    // Null values print as "null" because calling ToString on them would throw.
                    if (pair.Value != null)
                    {
                        sb.AppendLine(pair.Value.ToString());
                    }
                    else
                    {
                        sb.AppendLine("null");
                    }
                }
                Logger.Info(sb.ToString());
            }
        }
    }
}
