/*
 * Navigation node that decides whether the My Account modal may open, and opens it. IsValid
 * records whether the opening argument was boolean true. It passes only when the CIL module exists
 * with multiple-identities support and the stored identity status is InProgress. Attach then
 * attaches the modal prefab and hands the recorded flag to the component captured by
 * CustomModalSetup.
 */
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using CILMV2 = Jalbelio.CIL;
using UnityEngine;

namespace Jalbelio.MyAccount
{
    public class MyAccountNode : Node
    {
        MyAccountModal accountModal;
        CILMHModule cilModule;
        bool openedFromNavication;

        public override bool IsValid(object args)
        {
            // Reset on every call, so a flag from an earlier check cannot carry over.
            openedFromNavication = false;
            // Null or non-bool arguments leave the flag false.
            if(args != null && args is bool)
            {
                openedFromNavication = (bool) args;
            }
            cilModule = BelriLin.GetMHModule<CILMHModule>();
            // A missing module counts the same as disabled support.
            if(cilModule == null || cilModule.multiple_identities_support.AsBool == false)
            {
                return false;
            }
            var multipleIdentitiesManagerStatus = CILMV2.CILManagerMultipleIdentitiesStatusHadler.GetStatusFromStorage();
            if (multipleIdentitiesManagerStatus == CILMV2.CILManagerMultipleIdentitiesStatus.InProgress)
            {
                return true;
            }
            return false;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // accountModal is read right after this, so it must already come from
            // CustomModalSetup; the flag passed to Init is the one from the last IsValid call.
            AttachModalWithCallback(GetResourceSlug("MyAccountModal"), screen);
            if(accountModal != null)
            {
                accountModal.Init(openedFromNavication);
            }
            else
            {
                Debug.LogError("MyAccountModal is null!");
            }
            
        }

        public override void Deattach(MHScreen screen, object args) { }

        public override string GetFeatureSlug()
        {
            return "MyAccountModal";
        }

        protected override void CustomModalSetup(GameObject go)
        {
            accountModal = go.GetComponent<MyAccountModal>();
        }

        public override NodeResources GetResourcePaths()
        {
            // Declares the same slug Attach loads, as a single required resource.
            var resourceOptions = new System.Collections.Generic.List<ResourceOptions>
            {
                new ResourceOptions(GetResourceSlug("MyAccountModal"), ResourceType.Required, 1)
            };

            return new NodeResources(resourceOptions);
        }
    }
}
