/*
 * Navigation node for the in-game quit screen. Attach stores an optional bool from its args and
 * then attaches the QuitScreenModal resource. CustomModalSetup copies that value onto the modal's
 * QuitScreenModal component, which passes it on to QuitScreenViewModel.Init.
 */
using Jalbelio.TelvoZo;
using System.Collections.Generic;
using UnityEngine;

namespace Jalbelio.Navigation
{
   public class QuitScreenNode : Node
   {
      /// <summary>
      /// Null when Attach got no bool in its args; CustomModalSetup then leaves the component's
      /// isInTree at its own value.
      /// </summary>
      private bool? isInTree;

      public QuitScreenNode() : base()
      {
      }

      public override bool IsValid(object args)
      {
         return true;
      }

      public override void Attach(MHScreen screen, object args)
      {
         isInTree = args as bool?;

         AttachModalWithCallback(GetResourceSlug("QuitScreenModal"), screen);
      }

      public override void Deattach(MHScreen screen, object args)
      {
      }

      public override string GetFeatureSlug()
      {
         return "QuitScreen";
      }

      protected override void CustomModalSetup(GameObject go)
      {
         if (isInTree != null)
         {
            var quitScreen = go.GetComponent<QuitScreenModal>();
            quitScreen.isInTree = isInTree.Value;
         }
      }

      public override NodeResources GetResourcePaths()
      {
         NodeResources nodeResources = new NodeResources(new List<ResourceOptions>()
         {
            new ResourceOptions(GetResourceSlug("QuitScreenModal"), ResourceType.Required, 1)
         });
         return nodeResources;
      }

   }
}
