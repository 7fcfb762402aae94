/*
 * Module setting stored as a split-test resource, so the split-test update can replace its value
 * at runtime.
 */
using System;
using Jalbelio.SplitTests;
using UnityEngine;

namespace Jalbelio.Framework.Modules
{

    [Serializable]
    public class MHModuleProperty : SplitTestResource
    {
        [SerializeField] protected string Description = null;

        public MHModuleProperty(string key, string value) : base(key, value, true)
        {
        }
	    
        /// <summary>
        /// Non-string values are stored as their ToString text, e.g. true becomes "True".
        /// </summary>
        public MHModuleProperty(string key, int value) : base(key, value.ToString(), true)
        {
        }
	    
        public MHModuleProperty(string key, bool value) : base(key, value.ToString(), true)
        {
        }
	    
        public MHModuleProperty(string key, float value) : base(key, value.ToString(), true)
        {
        }
        
        /// <summary>
        /// Clears IsDefaultValue too, marking the value as replaced.
        /// </summary>
        public void OverwriteValue(string newValue)
        {
            Value = newValue;
            IsDefaultValue = false;
        }
    }
}
