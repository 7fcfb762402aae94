/*
 * Navigation node for the main menu modal. It attaches the main menu prefab from its own feature
 * skin, declares the prefab and the extras button as required resources, and declares the login
 * and logout elements as pooled.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.TelvoZo;
using Jalbelio.Navigation;
using UnityEngine;
using DRADAFEN;

public class MainMenuNode : Node {
    
	public MainMenuNode(){
	} 
		
	public override bool IsValid(object args) {
		bool valid = true;
		// valid reflects the FTUE check only if this listener runs before AddListener returns; a
		// later call changes a captured local that is no longer read, so the result stays true.
		EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this,ev =>{
			valid = ev.instance.HasFinished("main");
		});
		return valid;	
	}		
	
	public override void Attach(MHScreen screen, object args) {
		AttachModalWithCallback(new FeatureSkinElementSlugs(GetFeatureSlug(),"MainMenuPrefab"), screen);
	}	
	
	public override void Deattach(MHScreen screen, object args) {

	}
	
	/// <summary>
	/// Only the main menu prefab uses this node's own feature slug; the extras button and the login
	/// and logout elements come from the MainMenuExtras feature.
	/// </summary>
	public override NodeResources GetResourcePaths() {
		return new NodeResources(new System.Collections.Generic.List<ResourceOptions>{
			new ResourceOptions(GetResourceSlug("MainMenuPrefab") , ResourceType.Required),
			new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "ExtrasBtn"), ResourceType.Required),
			new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "FacebookLogin"), ResourceType.Pooled),
			new ResourceOptions(new FeatureSkinElementSlugs("MainMenuExtras", "FacebookLogout"), ResourceType.Pooled)
		});
	}	

	public override string GetFeatureSlug() {
		return "MainMenuModal";		
	}
}
