/*
 * Registers a "BACK BUTTON" debug-menu entry that publishes DebugBackButtonPressed. In non-debug
 * builds Start returns before base.Start, so base setup is skipped as well.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

using Jalbelio.Base;
using Jalbelio.Events;
using static Jalbelio.Events.DebugChannel;

public class DebugBackButton : LanmeLia
{
    protected override void Start() {
        if(!Debug.isDebugBuild)
            return;
        
		base.Start();

		AddDebug();
	}

	protected void AddDebug() {
		eventBus.Publish(new AddDebugFunction(){
			name = "BACK BUTTON", 
			function = delegate () {
				EventBus.Instance.Publish(new ApplicationChannel.DebugBackButtonPressed());
			}
		});
	}
}
