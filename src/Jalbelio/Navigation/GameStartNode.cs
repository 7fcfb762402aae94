/*
 * Navigation node that shows the start ribbon as a modal: it declares the StartRibbon resource as
 * required and attaches that modal on Attach, accepting any arguments.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using System.Collections.Generic;
using Jalbelio.TelvoZo;
using AlraVex;

namespace Jalbelio.Navigation 
{
	public class GameStartNode : Node 
	{
		private List<Player> players;
		private EventBus boardBus;

		#region implemented abstract members of Node
		public GameStartNode ()
		{
			/* EMPTY */
		}

		/// <summary>
		/// Any arguments are accepted, so navigation to this node is never refused here.
		/// </summary>
		public override bool IsValid (object args) 
		{
			/* EMPTY */
			return true;
		}

		public override void Attach (MHScreen screen, object args) 
		{
			AttachModalWithCallback(GetResourceSlug("StartRibbon"), screen);
		}

		public override void Deattach (MHScreen screen, object args) 
		{
			/* EMPTY */
		}

		/// <summary>
		/// This slug must match the one attached in Attach.
		/// </summary>
		public override NodeResources GetResourcePaths ()
		{
			List<ResourceOptions> requestedResources = new List<ResourceOptions>()
			{
				new ResourceOptions(GetResourceSlug("StartRibbon"), ResourceType.Required, 1)
			};
			return new NodeResources(requestedResources);
		}
		#endregion

		public override string GetFeatureSlug()
		{
			return "StartGameModal";
		}
	}
}
