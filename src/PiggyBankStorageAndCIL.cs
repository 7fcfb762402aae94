/*
 * Keeps the piggy bank quantity and purchase count in a local JSON document cached in PlayerPrefs,
 * and merges it with the custom_data.piggy_bank_data section of the CIL manager's current document
 * after every write and every CIL document update. The merged values go back into both documents,
 * and PiggyBankServerDataUpdated is published only when the CIL-side values changed. Without a CIL
 * manager holding data, only the local copy is kept.
 */
using System;
using Jalbelio.CIL;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using SimpleJSON;
using UnityEngine;

public class PiggyBankStorageAndCIL : PiggyBankStorageBase
{
	public const string cilDocumentKeyBase = "custom_data";
	public const string cilDocumentKeyPiggyBank = "piggy_bank_data";
	protected CILManager cil;
	protected JSONNode localDocument = JSON.Parse("{}");

	public PiggyBankStorageAndCIL()
	{
		// Loaded first so the getters have values before the CIL manager arrives through the
		// provider event.
		LoadFromLocalCache();

		EventBus.Instance.AddListener<ProviderRequestAsync<CILManager>>(this, ev => cil = ev.instance);
		EventBus.Instance.Publish(new ProviderRequestAsync<PiggyBankStorageBase>(this));
		EventBus.Instance.AddListener<CilEventChannel.NewIdentity>(this, AtNewIdentity);
		EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, AtDocumentUpdate);
	}

	public override int PiggyBankQuantity
	{
		get
		{
			// In SimpleJSON a missing key compares equal to null; assigning AsInt creates it, here
			// only in memory until the next save.
			if (localDocument["pb_quantity"] == null)
			{
				localDocument["pb_quantity"].AsInt = 0;
				return 0;
			}
			return localDocument["pb_quantity"].AsInt;
		}
		set
		{
			localDocument["pb_quantity"].AsInt = Mathf.Max(0, value);
			SaveAndSync();
		}
	}

	public override int PiggyBankPurchaseNumber
	{
		get
		{
			if (localDocument["pb_purchase_number"] == null)
			{
				localDocument["pb_purchase_number"].AsInt = 0;
				return 0;
			}
			return localDocument["pb_purchase_number"].AsInt;
		}
		set
		{
			// The local count never goes down: stored 4 and a new value 2 keep 4.
			localDocument["pb_purchase_number"].AsInt = Mathf.Max(localDocument["pb_purchase_number"].AsInt, value);
			SaveAndSync();
		}
	}

	protected void LoadFromLocalCache()
	{
		try
		{
			localDocument = JSON.Parse(PlayerPrefs.GetString("piggy_bank_key_store", "{}"));
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			// An unreadable cache falls back to an empty document.
			localDocument = JSON.Parse("{}");
		}
	}

	protected void SaveAndSync()
	{
		PlayerPrefs.SetString("piggy_bank_key_store", localDocument.ToString());
		SyncLocalAndCilDocuments();
	}

	protected void AtDocumentUpdate(CilEventChannel.DocumentUpdate ev)
	{
		SyncLocalAndCilDocuments();
	}

	protected void SyncLocalAndCilDocuments()
	{
		if (cil != null && cil.HasData())
		{
			JSONNode customData = cil.currentDocument.projectFields[cilDocumentKeyBase] == null
				? JSON.Parse("{}")
				: cil.currentDocument.projectFields[cilDocumentKeyBase];
			JSONNode piggyBankData = cil.currentDocument.projectFields[cilDocumentKeyBase] == null || cil.currentDocument.projectFields[cilDocumentKeyBase][cilDocumentKeyPiggyBank] == null
				? JSON.Parse("{}")
				: cil.currentDocument.projectFields[cilDocumentKeyBase][cilDocumentKeyPiggyBank];
			// Copied before merging so the change flags below can compare old and new CIL values.
			JSONNode previousPiggyBankData = JSONHelper.DeepCopy(piggyBankData);

			JSONNode quantityNode = piggyBankData["pb_quantity"];
			// Quantity merges with JSONHelper.HelperGetMaxValue and purchase count with
			// HelperGetMinValue, each written to both documents.
			int value = JSONHelper.HelperGetMaxValue(piggyBankData, localDocument, "pb_quantity", 0);
			localDocument["pb_quantity"].AsInt = value;
			quantityNode.AsInt = value;

			JSONNode purchaseNumberNode = piggyBankData["pb_purchase_number"];
			value = JSONHelper.HelperGetMinValue(piggyBankData, localDocument, "pb_purchase_number", 0);
			localDocument["pb_purchase_number"].AsInt = value;
			purchaseNumberNode.AsInt = value;

			PlayerPropertiesChannel.PiggyBankServerDataUpdated updateEvent = new PlayerPropertiesChannel.PiggyBankServerDataUpdated(cilDocumentKeyBase, customData);
			updateEvent.newPiggyBankBankQunatity = piggyBankData["pb_quantity"].AsInt != previousPiggyBankData["pb_quantity"].AsInt;
			updateEvent.newPiggyBankPurchaseNumber = piggyBankData["pb_purchase_number"].AsInt != previousPiggyBankData["pb_purchase_number"].AsInt;

			if (updateEvent.newPiggyBankBankQunatity || updateEvent.newPiggyBankPurchaseNumber)
			{
				EventBus.Instance.Publish(updateEvent);
			}
		}
		else
		{
			Debug.LogWarning("PiggyBankStorage NO CIL TO SAVE");
		}
	}

	protected void AtNewIdentity(CilEventChannel.NewIdentity ev)
	{
		bool hasPiggyBankData = ev.cilDocument.projectFields[cilDocumentKeyBase] != null && ev.cilDocument.projectFields[cilDocumentKeyBase][cilDocumentKeyPiggyBank] != null;
		if (hasPiggyBankData)
		{
			// Drops the in-memory local values so they are not merged into the new identity's
			// data; the PlayerPrefs copy changes only on the next save.
			localDocument = JSON.Parse("{}");
		}
	}
}
