/*
 * Navigation node that is always valid and, on attach, opens the AchievementModal resource as a
 * modal on the screen. It declares that resource as required and does nothing on detach.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Modals;
using System;
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
  public class AchievementNode : Node
  {
    public AchievementNode()
    {
    }

    public override bool IsValid(System.Object args)
    {
      return true;
    }

    public override void Attach(MHScreen screen, System.Object args)
    {
      AttachModalWithCallback(GetResourceSlug("AchievementModal"), screen);
    }

    public override void Deattach(MHScreen screen, System.Object args)
    {
    }

    public override string GetFeatureSlug()
    {
      return "AchievementModal";
    }

    public override NodeResources GetResourcePaths()
    {
      return new NodeResources(new List<ResourceOptions>(){
                new ResourceOptions(this.GetResourceSlug("AchievementModal"), Jalbelio.TelvoZo.ResourceType.Required)
            });
    }
  }
}
