/*
 * Navigation node that decides whether the session-expired modal should be shown and attaches it
 * by resource slug. IsValid is true only when FacebookMHModule exists with session_expired_popup
 * on, and a FacebookManager has been delivered through the sticky provider event, and its
 * IsSessionExpied returns true.
 */
using Jalbelio.Events;
using Jalbelio.Base;
using UnityEngine;
using Jalbelio.Navigation;

public class FacebookSessionExpiredNode : Node 
{
	private FacebookMHModule fbModule;
	private FacebookManager facebookManager;

	public FacebookSessionExpiredNode()
	{		
		
	}

	public override bool IsValid(object args)
	{
		InitComponents();

		bool valid = false;
		if(fbModule != null)
		{
			
			if(fbModule.session_expired_popup.AsBool && facebookManager != null )
			{
				if(facebookManager.IsSessionExpied())
				{
					valid = true;
				}
			}
		}

		return valid;
	}

	
	private void InitComponents()
	{
		fbModule = BelriLin.GetMHModule<FacebookMHModule>();

		// The manager is set only in this callback. If facebookManager is still null at the check
		// in IsValid, the node is not valid.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<FacebookManager>>(this,ev=>{
			facebookManager = ev.instance;
		});
	}

	public override void Attach (MHScreen screen, object args)
	{
		this.screen = screen;
		AttachModalWithCallback (GetResourceSlug("FacebookSessionExpiredModal"), screen);
	}

	public override void Deattach (MHScreen screen, object args)
	{

	}

	public override string GetFeatureSlug ()
	{
		return "FacebookSessionExpired";
	}
}
