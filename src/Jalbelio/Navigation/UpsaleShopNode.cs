/*
 * Navigation node for the upsale shop modal. It is valid only while the upsale shop manager,
 * received through the provider event, reports a valid upsale. Attaching it opens the
 * UpsaleShopModal resource, which is its single required resource.
 */
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Navigation;
using DRADAFEN;
using AlraVex;
using UnityEngine;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
    public class UpsaleShopNode : Node
    {
        public UpsaleShopNode() : base()
        {
        }
        
        private Jalbelio.Upsale.UpsaleShopManager upsaleShopManager;
        
        public override bool IsValid(object args)
        {
            // While no manager has arrived, each call registers another provider handler, so
            // IsValid keeps returning false until a handler has stored a manager that reports
            // valid.
            if (upsaleShopManager == null)
            {
                EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<Jalbelio.Upsale.UpsaleShopManager>>(this,
                    delegate(StickyChannel.ProviderRequestAsync<Jalbelio.Upsale.UpsaleShopManager> ev)
                    {
                        upsaleShopManager = ev.instance;
                    });
            }

            if (upsaleShopManager != null && upsaleShopManager.IsUpsaleShopValid())
            {
                return true;
            }
            
            return false;
        }

        public override void Attach(MHScreen screen, object args)
        {
            // Uses the same resource slug as GetResourcePaths, so the attached modal is the
            // resource the node declares.
            AttachModalWithCallback(GetResourceSlug("UpsaleShopModal"), screen);
        }

        public override void Deattach(MHScreen screen, object args)
        {            
        }

        public override string GetFeatureSlug()
        {
            return "UpsaleShop";
        }

        public override NodeResources GetResourcePaths()
        {
            return new NodeResources
                (
                    new List<ResourceOptions>
                    {
                        new ResourceOptions(GetResourceSlug("UpsaleShopModal"), ResourceType.Required, 1, true)
                    }
                );
        }
    }
}
