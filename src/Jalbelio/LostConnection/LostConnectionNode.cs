/*
 * Navigation node for the lost-connection modal. It is valid only while the persistent connection
 * module is enabled, a connection manager has been provided, and that manager reports
 * Disconnected. Attach then shows either the full or the partial modal.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Navigation;
using Jalbelio.Framework.PersistentConnection;
using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using Jalbelio.TelvoZo;

namespace Jalbelio.LostConnection
{
    public class LostConnectionNode : Node
    {
        IPersistentConnectionManager connectionManager;
        private PersistentConnectionMHModule module;

        public LostConnectionNode()
        {
            module = BelriLin.GetMHModule<PersistentConnectionMHModule>();
            // Without an enabled module no listener is added, so connectionManager stays null and
            // IsValid always returns false.
            if (module != null && module.enabled.AsBool)
            {
                 AddListeners();
            }

        }

        void AddListeners()
        {
            EventBus.Instance.AddListener<ProviderRequestAsync<IPersistentConnectionManager>>(this, (ProviderRequestAsync<IPersistentConnectionManager> e) => {
                connectionManager = e.instance;
            }); 
        }

        public override bool IsValid(object args)
        {
            if (module == null || !module.enabled.AsBool || connectionManager == null)
            {
                return false;
            }
            return connectionManager.GetCurrentStatus() == PersistentConnectionStatus.Disconnected;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // Defaults to the full modal. Null or non-bool args give ModalFull, args true gives
            // ModalFull, and args false gives ModalPartial.
            bool serverDown = true;
            if (args != null)
            {
                if (args is bool)
                {
                    serverDown = (bool)args;
                }
            }
            if (serverDown)
            {
                AttachModalWithCallback(GetResourceSlug("ModalFull"), screen);
            }
            else
            {
                AttachModalWithCallback(GetResourceSlug("ModalPartial"), screen);
            }
        }

        public override void Deattach(MHScreen screen, object args)
        {
            // Removes the provider listener added in the constructor, so connectionManager is no
            // longer updated after detaching.
            EventBus.Instance.RemoveAllListeners(this);
        }

        public override string GetFeatureSlug()
        {
            return "LostConnection";
        }

        public override NodeResources GetResourcePaths()
        {
            // Both modal variants are listed as required, because Attach may pick either one at
            // show time.
            return new NodeResources(new List<ResourceOptions>() { new ResourceOptions( GetResourceSlug ( "ModalPartial"), ResourceType.Required, 1), new ResourceOptions( GetResourceSlug ( "ModalFull"), ResourceType.Required, 1) } );
        }
    }
}
