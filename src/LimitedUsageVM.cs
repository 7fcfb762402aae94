/*
 * Binds a LimitedUsageModel to UI texts and child Selectables. Start can create the component's
 * own model from defaultQuantity and ID. AttachModel subscribes the text refresh and depletion
 * handlers, then shows the current count. DetachModel and OnDestroy unsubscribe, so the model's
 * events stop calling into this component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalbelio.Base;

public class LimitedUsageVM : LanmeLia
{
	public bool disableSelectablesAtDepletion;
	public LimitedUsageModel model { get; private set; }
	public string ID;
	public Text[] textsToUpdateQuantity;
	public int defaultQuantity = 3;
	public bool autoCreateModel = true;

	void Start()
	{
		base.Start ();
		if (autoCreateModel) {
			LimitedUsageModel m = new LimitedUsageModel (defaultQuantity, ID);
			AttachModel (m);
		}
	}

	public void AttachModel(LimitedUsageModel newModel)
	{
		// Detaching first keeps a previously attached model from still writing its count into
		// these texts.
		DetachModel();
		model = newModel;
		model.AtQuantityUpdate.AddListener(UpdateTexts);
		model.AtDepletion.AddListener (AtDepletion);
		UpdateTexts ();
	}

	protected void AtUse()
	{
		UpdateTexts ();
	}

	protected void AtDepletion()
	{
		if (disableSelectablesAtDepletion) {
			// The true argument includes inactive children as well. Nothing here re-enables the
			// Selectables when the model is Reset.
			Selectable[] selectables = GetComponentsInChildren<Selectable>(true);
			foreach (Selectable s in selectables) {
				Debug.Log ("select found");
				s.interactable = false;
			}
		}
	}

	protected void UpdateTexts()
	{
		if(textsToUpdateQuantity == null)
			return;

		foreach (Text t in textsToUpdateQuantity) {
			t.text = model.quantityLeft.ToString();		
		}
	}

	public void DetachModel()
	{
		if (model == null)
			return;
		model.AtQuantityUpdate.RemoveListener (UpdateTexts);
		model.AtDepletion.RemoveListener (AtDepletion);
		model = null;
	}

	void OnDestroy()
	{
		DetachModel ();
	}
}
