/*
 * Navigation node for the quests modal: IsValid is a one-shot gate that passes once after
 * openAtNextCall is set and then closes again, and Attach shows the modal whose slug joins the
 * "Quests" feature slug with the "modal" element.
 */
using Jalbelio.TelvoZo;

namespace Jalbelio.Navigation
{
   public class QuestsNode : Node
   {
      #region Protected var

      /// <summary>
      /// IsValid clears this flag as soon as it reads it as true, so a second check fails unless
      /// the flag is set again.
      /// </summary>
      protected bool openAtNextCall = false;

      #endregion Protected var

      public override bool IsValid(object args)
      {
         if (openAtNextCall)
         {
            openAtNextCall = false;
            return true;
         }
         return false;
      }

      public override void Attach(MHScreen screen, object args)
      {
         var questSlug = new FeatureSkinElementSlugs(GetFeatureSlug(), "modal");
         AttachModalWithCallback(questSlug, screen);
      }

      public override void Deattach(MHScreen screen, object args)
      {
      }

      public override string GetFeatureSlug()
      {
         return "Quests";
      }

      public override NodeResources GetResourcePaths()
      {
         NodeResources popupResources = new NodeResources();
         return popupResources;
      }

   }
}
