/*
 * Fills one achievement tile in a UI list with its title, progress text, locked or unlocked
 * styling and a reward visual. InitCell first releases whatever the cell held. It then styles the
 * cell and either spawns a pooled item prefab or asks the slot system over EventBus to attach a
 * currency prefab. A locked achievement shows a box in place of the item, and some items also get
 * a second item. Before pooled objects are stretched into itemHolder, their RectTransform layout
 * is recorded in initialRectTransformValues, and ReleaseItemObject restores that layout before
 * handing them back to PoolManager.
 */
using Jalbelio.Achievements;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Tower;
using System;
using Jalbelio.Events;
using Jalbelio.Utils;
using System.Collections.Generic;

public class AchievementCell : Jalbelio.Base.LanmeLia
{
	public GameObject loader;
	public GameObject itemHolder;
	public GameObject currencyHolder;
	public Text titleText;
	public Text topText;
	public Text newText;
	public Image background;
	public Image frontRibbon;
	public Image newRibbon;
	public Image lockedIcon;
	/// <summary>
	/// Progress text colour for locked cells; darkColor is used for unlocked ones.
	/// </summary>
	public Color32 yellowColor = new Color32(243, 194, 54, 255);
	public Color32 darkColor = new Color32(85, 81, 90, 255);
	/// <summary>
	/// Set by SetCellBasedOnAchievement and read later by AddInitialRectTransformValues and
	/// AddItemAndStretch, so it must be set before either of them runs.
	/// </summary>
	public bool lockedItem;
	/// <summary>
	/// True only after an item reward has been placed; InitCell and ReleaseItemObject reset it to
	/// false.
	/// </summary>
	public bool hasDataSet;
	public Sprite lockedBackgroundSprite;
	public Sprite unlockedBackgroundSprite;

	protected Jalbelio.Achievements.Achievement achievement;
	protected TowerItemStorage itemStorage;
	protected TowerColorPalette blueprintPalette;
	protected TowerCollectionKeeper boxesCollection;
	/// <summary>
	/// Layout snapshot of each pooled RectTransform, taken before stretching and keyed by the
	/// transform itself; Dictionary.Add throws on a repeated key, so the dictionary is cleared on
	/// every release.
	/// </summary>
	private System.Collections.Generic.Dictionary<RectTransform, AchievementItemValues> initialRectTransformValues;
	private GameObject item;
	private GameObject currencyRewardPrefab;
	private GameObject extraItem;

	public virtual void InitCell(Jalbelio.Achievements.Achievement achievement, TowerItemStorage itemStorage, TowerColorPalette blueprintPalette, TowerCollectionKeeper boxesCollection)
	{
		// A reused cell must return its previous pooled objects and restore their layout before a
		// new achievement is loaded.
		if (item != null || extraItem != null || currencyRewardPrefab != null)
		{
			ReleaseItemObject();
		}

		hasDataSet = false;
		loader.SetActive(true);
		lockedItem = false;

		this.achievement = achievement;
		this.itemStorage = itemStorage;
		this.blueprintPalette = blueprintPalette;
		this.boxesCollection = boxesCollection;

		// A null achievement leaves the cell cleared with the loader showing.
		if (achievement == null)
			return;

		SetCellBasedOnAchievement();

		// Currency rewards come through the slot event system; every other reward is a pooled item
		// prefab.
		if (!achievement.HasCurrencyReward())
			AddItemPrefab();
		else
			AddCurrencyPrefab();
	}

	void SetCellBasedOnAchievement()
	{
		titleText.text = achievement.GetTitleAsString();

		// Both locked statuses share the locked styling, but only LockedNotSeen also shows the new
		// ribbon.
		if (achievement.status == AchievementStatus.Locked || achievement.status == AchievementStatus.LockedNotSeen)
		{
			lockedItem = true;
			background.sprite = lockedBackgroundSprite;
			lockedIcon.enabled = true;
			topText.color = yellowColor;

			newRibbon.gameObject.SetActive(achievement.status == AchievementStatus.LockedNotSeen);
			// A current amount equal to int.MaxValue or int.MinValue, or to BasementFloor's
			// default value for that condition, is treated as having no progress to show, so the
			// text becomes "- / " followed by the required amount.
			if (achievement.currentAmount == int.MaxValue
			        || achievement.currentAmount == int.MinValue
			        || (achievement.condition == AchievementCondition.BasementFloor
			            && achievement.currentAmount == AchievementCondition.BasementFloor.GetDefaultValue()))
			{
				topText.text = "- / " + achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
			}
			else
			{
				// Numbers are formatted with the EN_US culture, so the text does not change with
				// the device locale.
				topText.text = achievement.GetUICurrentAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US)
				+ " / " + achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
			}
		}
		else
		{
			lockedItem = false;

			background.sprite = unlockedBackgroundSprite;
			lockedIcon.enabled = false;
			topText.color = darkColor;

			newRibbon.gameObject.SetActive(achievement.status == AchievementStatus.New);
			// Unlocked cells show only the required amount, without progress.
			topText.text = achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
		}
	}

	void InitItemFromPool()
	{
		// Locked achievements show a box that can hold the reward rather than the reward itself.
		if (achievement.status == AchievementStatus.Locked || achievement.status == AchievementStatus.LockedNotSeen)
		{
			GameObject rewardItem = itemStorage.GetItemPrefab(achievement.itemRewardId);

			if (rewardItem != null)
			{
				GameObject box = GetBox(rewardItem);
				item = PoolManager.SpawnObject(box);
			}
			else
			{
				item = PoolManager.SpawnObject(itemStorage.GetItemPrefab(achievement.itemRewardId));
			}
		}
		else
		{
			item = PoolManager.SpawnObject(itemStorage.GetItemPrefab(achievement.itemRewardId));
		}
	}

	/// <summary>
	/// Needs the reward's TowerItem and a TowerContainerInsertable with at least one slot, and uses
	/// the first slot's container; if a piece is missing or no box matches, an exception is thrown,
	/// which AddItemPrefab catches and logs. Boxes without a validator always qualify, so the order
	/// returned by GetAllItemsFor decides which box is used when several match.
	/// </summary>
	GameObject GetBox(GameObject rewardItem)
	{
		TowerItem towerItem = rewardItem.GetComponent<TowerItem>();
		Container container = rewardItem.GetComponent<TowerContainerInsertable>().slots[0];
		string rewardItemCollection = itemStorage.GetCollectionSlugForItem(towerItem.itemId);

		// sortiranje po validatorima - zbog vece univerzalnosti
		List<GameObject> matchingBoxes = new List<GameObject>();
		List<GameObject> allBoxItems = boxesCollection.GetAllItemsFor(container, 0);

		foreach (GameObject box in allBoxItems)
		{
			ITowerItemValidator validator = box.GetComponent<ITowerItemValidator>();
			if (validator == null)
			{
				matchingBoxes.Add(box);
				continue;
			}

			if (validator.IsValid(0, rewardItemCollection))
			{
				matchingBoxes.Add(box);
			}

		}

		// vracam uvek prvu samo
		return matchingBoxes[0];
	}

	void AddCurrencyPrefab()
	{
		string status = string.Empty;

		if (achievement.status == AchievementStatus.Locked || achievement.status == AchievementStatus.LockedNotSeen)
		{
			status = "locked";
		}
		else if (achievement.status == AchievementStatus.New)
		{
			status = "new";
		}
		else
		{
			status = "unlocked";
		}

		string type = "currency_reward";
		// Builds the slot prefab name from the currency and the state; for example, a currency
		// that prints as " Coins" on a New achievement gives "currency_reward_coins_new".
		string name = type + "_" + achievement.rewardCurrencyName.ToString().Trim().ToLower() + "_" + status;

		try
		{
			// The callback stores the attached instance so ReleaseItemObject knows to detach it,
			// and it hides the loader only once the attachment completes.
			EventBus.Instance.Publish(new SlotChannel.AttachPrefab("AchievementReward",
				name, type,
				delegate (GameObject go)
				{
					currencyRewardPrefab = go;

					loader.SetActive(false);
				},
				currencyHolder, false));
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	void AddItemPrefab()
	{
		// Without an item storage nothing is spawned and the loader stays visible.
		if (itemStorage != null)
		{
			try
			{
				InitItemFromPool();
				// Snapshots are taken before AddItemAndStretch changes anchors and offsets, so the
				// stored values are the prefab's own layout.
				AddInitialRectTransformValues(item);

				string extraItemId;
				if (ShouldShowExtraItem(item, out extraItemId))
				{
					extraItem = PoolManager.SpawnObject(itemStorage.GetItemPrefab(extraItemId));
					AddInitialRectTransformValues(extraItem);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
			}

			// If spawning failed, the cell keeps its loader and hasDataSet stays false.
			if (item == null)
			{
				return;
			}

			AddItemAndStretch(item);

			if (extraItem != null)
			{
				AddItemAndStretch(extraItem);
			}

			loader.SetActive(false);

			hasDataSet = true;
		}
	}

	/// <summary>
	/// Records the root, the AnimationContainer child and the backLayer and frontLayer children
	/// when each is present. AnimationContainer is recorded only for locked cells, the same
	/// condition under which AddItemAndStretch stretches it.
	/// </summary>
	void AddInitialRectTransformValues(GameObject itemToAdd)
	{
		if (itemToAdd == null)
		{
			return;
		}

		if (initialRectTransformValues == null)
		{
			initialRectTransformValues = new System.Collections.Generic.Dictionary<RectTransform, AchievementItemValues>();
		}

		RectTransform itemRectTransform = itemToAdd.GetComponent<RectTransform>();
		initialRectTransformValues.Add(itemRectTransform, new AchievementItemValues(itemRectTransform));

		if (lockedItem)
		{
			Transform animationContainerTransform = itemToAdd.transform.Find("AnimationContainer");
			if (animationContainerTransform != null)
			{
				RectTransform itemRectTransformAnimCont = animationContainerTransform.GetComponent<RectTransform>();
				initialRectTransformValues.Add(itemRectTransformAnimCont, new AchievementItemValues(itemRectTransformAnimCont));
			}
		}

		Transform backLayerTransform = itemToAdd.transform.Find("backLayer");
		if (backLayerTransform != null)
		{
			RectTransform backLayer = backLayerTransform.GetComponent<RectTransform>();
			initialRectTransformValues.Add(backLayer, new AchievementItemValues(backLayer));
		}

		Transform frontLayerTransform = itemToAdd.transform.Find("frontLayer");
		if (frontLayerTransform != null)
		{
			RectTransform frontLayer = frontLayerTransform.GetComponent<RectTransform>();
			initialRectTransformValues.Add(frontLayer, new AchievementItemValues(frontLayer));
		}
	}

	void AddItemAndStretch(GameObject itemToAdd)
	{
		if (itemToAdd == null)
		{
			return;
		}
		itemToAdd.transform.SetParent(itemHolder.transform);
		// SetParent keeps world scale by default, so the local scale is reset to one after
		// reparenting.
		itemToAdd.transform.localScale = Vector3.one;
		itemToAdd.StretchToParent();

		//color box
		FillItemColor(itemToAdd);

		if (lockedItem)
		{
			Transform animationContainerTransform = itemToAdd.transform.Find("AnimationContainer");
			if (animationContainerTransform != null)
			{
				animationContainerTransform.gameObject.StretchToParent();
			}
		}

		// Every child Image is stretched with preserveAspect on, so its sprite fills itemHolder
		// without distortion; SetItemToInitialValues turns preserveAspect back off on recorded
		// transforms.
		Image[] images = itemToAdd.GetComponentsInChildren<Image>();
		foreach (Image img in images)
		{
			img.gameObject.StretchToParent();
			img.preserveAspect = true;
		}
	}

	/// <summary>
	/// Applies the blueprint palette to each TowerColorPalletBrush under the object;
	/// GetComponentsInChildren without arguments skips inactive children.
	/// </summary>
	protected void FillItemColor(GameObject itemToColor)
	{
		if (itemToColor == null)
		{
			return;
		}

		TowerColorPalletBrush[] brushes = itemToColor.GetComponentsInChildren<TowerColorPalletBrush>();

		foreach (TowerColorPalletBrush brush in brushes)
		{
			brush.Apply(blueprintPalette);
		}
	}

	/// <summary>
	/// Anchors are restored before offsets because offsets are measured from the anchors; reversing
	/// that order would place the rect against stale anchors.
	/// </summary>
	private void SetItemToInitialValues(RectTransform itemRect, AchievementItemValues values)
	{
		if (itemRect == null)
		{
			return;
		}

		//refresh anchors and offsets before setting rect
		itemRect.anchorMin = values.anchorMin;
		itemRect.anchorMax = values.anchorMax;
		itemRect.offsetMin = values.offsetMin;
		itemRect.offsetMax = values.offsetMax;

		itemRect.rect.Set(values.transformData.rect.x, values.transformData.rect.y, values.transformData.rect.width, values.transformData.rect.height);

		Image image = itemRect.GetComponent<Image>();
		if (image != null)
		{
			image.preserveAspect = false;
		}
	}

	/// <summary>
	/// Undoes InitCell. It restores recorded layouts before the objects go back to PoolManager, so
	/// the next user gets the prefab's own layout. It then empties the snapshot dictionary,
	/// releases item and extraItem, detaches the currency prefab through the slot event and shows
	/// the loader again.
	/// </summary>
	public void ReleaseItemObject()
	{
		if (initialRectTransformValues != null)
		{
			foreach (KeyValuePair<RectTransform, AchievementItemValues> item in initialRectTransformValues)
			{
				SetItemToInitialValues(item.Key, item.Value);
			}
		}

		if (initialRectTransformValues != null)
		{
			initialRectTransformValues.Clear();
		}
		else
		{
			initialRectTransformValues = new System.Collections.Generic.Dictionary<RectTransform, AchievementItemValues>();
		}

		if (item != null)
		{
			PoolManager.ReleaseObject(item);
			item = null;
		}

		if (extraItem != null)
		{
			PoolManager.ReleaseObject(extraItem);
			extraItem = null;
		}

		if (currencyRewardPrefab != null)
		{
			try
			{
				// Detaches by the same "currency_reward" type and holder used when attaching; the
				// reference is cleared only if publishing does not throw.
				EventBus.Instance.Publish(new SlotChannel.DetachPrefab("currency_reward", currencyHolder));

				currencyRewardPrefab = null;
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}

		loader.SetActive(true);
		hasDataSet = false;
	}

	/// <summary>
	/// Only items whose slots include Container.A2 can get a second item, and the id depends on the
	/// item's collection slug. For BistroBoxesCollection items the CollectionBoxItemValidator list
	/// must match exactly: ["CafeCollection"] picks the _h id, and ["DefaultCollection",
	/// "FusionCollection"] in that order picks the _a id. Any other list returns false.
	/// </summary>
	bool ShouldShowExtraItem(GameObject go, out string extraItemId)
	{
		extraItemId = null;

		TowerItem item = go.GetComponent<TowerItem>();
		TowerContainerInsertable insertable = go.GetComponent<TowerContainerInsertable>();

		if (item == null || insertable == null)
		{
			return false;
		}

		string itemCollectionSlug = itemStorage.GetCollectionSlugForItem(item.itemId);

		// An item that belongs to no collection logs an error and gets no extra item.
		if (string.IsNullOrEmpty(itemCollectionSlug))
		{
			Logger.Error("Item is not found in any collection!");
			return false;
		}

		List<Container> coolingContainer = new List<Container>(insertable.slots);

		if (coolingContainer.Contains(Container.A2))
		{
			if (itemCollectionSlug == "DefaultCollection" || itemCollectionSlug == "FusionCollection")
			{
				extraItemId = "bistro_a1_a";
				return true;
			}
			else if (itemCollectionSlug == "CafeCollection")
			{
				extraItemId = "bistro_a1_h";
				return true;
			}
			else if (itemCollectionSlug == "BistroBoxesCollection")
			{
				var validator = go.GetComponent<CollectionBoxItemValidator>();

				if (validator.itemCollectionSlug.Length == 1 && validator.itemCollectionSlug[0] == "CafeCollection")
				{
					extraItemId = "bistro_a1_h";
					return true;
				}
				else if (validator.itemCollectionSlug.Length == 2 && validator.itemCollectionSlug[0] == "DefaultCollection" && validator.itemCollectionSlug[1] == "FusionCollection")
				{
					extraItemId = "bistro_a1_a";
					return true;
				}
			}
		}

		return false;
	}
}

/// <summary>
/// Value snapshot of a RectTransform's rect, anchors and offsets, taken by
/// AddInitialRectTransformValues and applied by SetItemToInitialValues.
/// </summary>
public class AchievementItemValues
{
	public TransformData transformData;
	public Vector2 anchorMin;
	public Vector2 anchorMax;
	public Vector2 offsetMin;
	public Vector2 offsetMax;

	public AchievementItemValues(RectTransform rectTransform)
	{
		transformData = new TransformData();
		transformData.rect = rectTransform.rect;
		anchorMin = new Vector2(rectTransform.anchorMin.x, rectTransform.anchorMin.y);
		anchorMax = new Vector2(rectTransform.anchorMax.x, rectTransform.anchorMax.y);
		offsetMin = new Vector2(rectTransform.offsetMin.x, rectTransform.offsetMin.y);
		offsetMax = new Vector2(rectTransform.offsetMax.x, rectTransform.offsetMax.y);
	}
}
