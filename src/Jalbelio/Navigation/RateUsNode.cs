/*
 * Navigation node for the rate-us modal, which it attaches with both the enter and the exit
 * transition skipped.
 */
using Jalbelio.Base;
using UnityEngine;

namespace Jalbelio.Navigation
{
    public class RateUsNode : Node
    {
        public RateUsNode() : base()
        {

        }

        /// <summary>
        /// A bool argument decides directly and skips every other check; otherwise the modal is
        /// valid only when RateUsScreenMHModule exists and is enabled and player prefs do not
        /// record the modal as already shown.
        /// </summary>
        public override bool IsValid(object args)
        {
            if (args is bool)
            {
                return (bool)args;
            }
            else
            {
                RateUsScreenMHModule module = BelriLin.GetMHModule<RateUsScreenMHModule>();
                if (module == null || !module.enabled.AsBool)
                    return false;        

                return !RateHelper.WasRateModalShown();
            }
        }

        public override void Attach(MHScreen screen, object args)
        {
            ignoreEnterTransition = true;
            ignoreExitTransition = true;

            AttachModalWithCallback(GetResourceSlug("RateUs"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {

        }

        public override string GetFeatureSlug()
        {
            return "RateUsModal";
        }
    }
}
