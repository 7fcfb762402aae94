/*
 * Shifts this object's local position by a fixed offset when a slot with the watched name gets an
 * attachment. This happens on a later attach event or, with retroactive search on, when the slot
 * manager is provided and the slot already has children. Each application adds the offset again,
 * and Revert subtracts it once.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;

public class ChangePositionAfterAttach : LanmeLia
{
	public string watchSlotLabel;
	public Vector3 addLocalOffset;
	protected Vector3 originalLocalPosition;
	public bool searchRetroactive = true;

	private void Start()
	{
		base.Start();
		originalLocalPosition = transform.localPosition;
		EventBus.Instance.AddListener<SlotChannel.AfterAttach>(this, this.AtSlotAttach);

		if (searchRetroactive)
		{
			// Handles attachments made before this listener existed: a watched slot that already
			// has a child counts as attached.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<SlotManager>>(this, (ev) =>
			{
				SlotManager slotManager = ev.instance;

				GameObject slotTransform = slotManager.FindSlotByName(watchSlotLabel);
				if (slotTransform != null && slotTransform.transform.childCount > 0)
				{
					// Move here
					ApplyOffset();
				}
			});
		}
	}

	private void AtSlotAttach(SlotChannel.AfterAttach ev)
	{
		if (ev.parentSlotName != watchSlotLabel)
		{
			return;
		}
		ApplyOffset();
	}

	protected void ApplyOffset()
	{
		Log("Change my position with " + addLocalOffset.ToString() + " " + gameObject.name);
		transform.localPosition += addLocalOffset;
	}

	public void Revert()
	{
		transform.localPosition -= addLocalOffset;
		Log("Revert my position with " + addLocalOffset.ToString() + " " + gameObject.name);
	}

	private void OnDestroy()
	{
		EventBus.Instance.RemoveAllListeners(this);
	}
}
