/*
 * Boots navigation on Start: it builds a Manager over a CHA1ScreenFlow, runs its Setup, then
 * publishes an Open request for the application root screen on the event bus.
 */
using Jalbelio.Base;
using Jalbelio.Navigation;
using UnityEngine;

namespace AlraVex {
    public class CHA1ManagerStarter : LanmeLia,IManagerStarter{
	
	    void Start() {
		    base.Start();
		    StartNavigation();
	    }
	
	    public void StartNavigation() {
		    var navManager = new Manager(new CHA1ScreenFlow());
		    navManager.Setup();
		    eventBus.Publish(new NavigationChannel.Open(new DrabeLia.ApplicationRoot()));
	    }
	    
	    public GameObject GetGameObject()
	    {
		    return base.gameObject;
	    }
    }    
}
