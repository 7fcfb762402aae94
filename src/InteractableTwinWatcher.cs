/*
 * Copies one Selectable's interactable state onto a list of other Selectables at Start and each
 * time the watched object is selected; myButton falls back to this object's Selectable.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using UnityEngine.EventSystems;

public class InteractableTwinWatcher : LanmeLia, ISelectHandler {
	public Selectable myButton;
	public Selectable[] copyCats;

	public void OnSelect(BaseEventData eventData) {
		UpdateCopyCats();
	}

	void Start() {
		if(myButton == null) {
			myButton = GetComponent<Selectable>();
		}
		UpdateCopyCats();
	}

	public void UpdateCopyCats() {
		foreach(var cat in copyCats) {
			cat.interactable = myButton.IsInteractable();
		}
	}
}
