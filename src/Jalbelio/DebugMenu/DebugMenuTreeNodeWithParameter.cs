/*
 * Menu leaf that calls a string-taking action instead of the base class's plain one. The base
 * action is passed as null, so HasAction, HasParameter and InvokeAtion are overridden to use
 * actionWithParameter. GetDefaultParameter returns the default given at construction.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Jalbelio.DebugMenu
{
    public class DebugMenuTreeNodeWithParameter : DebugMenuTreeNode
    {
        public UnityAction<string> actionWithParameter;
        protected string defaultParamValue;
        public DebugMenuTreeNodeWithParameter(string name, UnityAction<string> action, string defaultParamValue)
            : base(name, null)
        {
            this.actionWithParameter = action;
            this.defaultParamValue = defaultParamValue;
        }

        public override bool HasAction()
        {
            return actionWithParameter != null;
        }

        public override bool HasParameter()
        {
            return true;
        }

        public override string GetDefaultParameter()
        {
            return defaultParamValue;
        }

        public override void InvokeAtion(string param)
        {
            if (actionWithParameter != null)
            {
                actionWithParameter(param);
            }
        }
    }
}
