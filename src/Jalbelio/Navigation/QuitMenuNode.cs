/*
 * Navigation node for the app quit menu: it is always valid, attaches the QuitMenuModal resource
 * as a modal, and lists that same slug as its one required resource, so Attach and
 * GetResourcePaths must keep using the same name.
 */
using Jalbelio.TelvoZo;
using System.Collections.Generic;

namespace Jalbelio.Navigation
{
   public class QuitMenuNode : Node
   {
      public QuitMenuNode() : base()
      {
      }

      public override bool IsValid(object args)
      {
         return true;
      }

      public override void Attach(MHScreen screen, object args)
      {
         AttachModalWithCallback(GetResourceSlug("QuitMenuModal"), screen);
      }

      public override void Deattach(MHScreen screen, object args)
      {
      }

      public override string GetFeatureSlug()
      {
         return "QuitScreen";
      }

      public override NodeResources GetResourcePaths()
      {
         NodeResources nodeResources = new NodeResources(new List<ResourceOptions>()
         {
            new ResourceOptions(GetResourceSlug("QuitMenuModal"), ResourceType.Required, 1)
         });
         return nodeResources;
      }

   }
}
