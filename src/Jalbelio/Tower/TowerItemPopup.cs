/*
 * Positions and fills a popup that shows achievement progress for a tower item. Init stores the
 * item, its container, layout and slot objects, zeroes the content offset and starts listening for
 * the achievement manager, and UpdateUI is meant to run after it. UpdateUI toggles the icons and
 * places the popup above or below the item container, depending on the container kind. It then
 * nudges the content away from a nearby canvas edge and picks an achievement, which
 * SetTextFromAchievement turns into the three text fields. The edge-distance helpers treat the
 * layout's parent transform as the canvas.
 */
using DG.Tweening;
using Jalbelio.Achievements;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
	public class TowerItemPopup : LanmeLia
	{
		public Text progressText;
		public Text nameText;
		public Text defaultText;
		public Image lockedIcon;
		public Image arrowUp;
		public Image arrowDown;
		public RectTransform content;
		public RectTransform popupRect;

		private TowerItem item;
		private TowerLayout layout;
		private Container container;
		private TowerItemContainer itemContainer;

		AchievementManager achievementManager;
		List<GameObject> allItemsForSlot;
		float popupOffset = 20;
		float smallPopupContentOffset = 20;
		float mediumPopupContentOffset = 30;

		public void Init(TowerItem item, Container container, TowerLayout layout, TowerItemContainer itemContainer, List<GameObject> allItemsForSlot)
		{
			this.item = item;
			this.layout = layout;
			this.container = container;
			this.itemContainer = itemContainer;
			// Reset here so the single edge nudge that UpdateUI adds to content.position starts
			// from the content's home position.
			content.localPosition = Vector3.zero;

			this.allItemsForSlot = allItemsForSlot;

			AddListeners();
		}
		
		public void AddListeners()
		{
			if (achievementManager == null)
			{
				// The manager arrives through an event handler rather than a direct lookup; until
				// it runs, achievementManager stays null and UpdateUI falls back to the plain N/A
				// text.
				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this,
							   delegate (StickyChannel.ProviderRequestAsync<AchievementManager> e)
				{
					this.achievementManager = e.instance;
				});
			}
		}

		public void UpdateUI()
		{
			// An item id containing "container" in any letter case marks a container item: it gets
			// the lock icon here and a slot-wide achievement further down.
			lockedIcon.gameObject.SetActive(item.itemId.ToLower().Contains("container"));
			arrowDown.gameObject.SetActive(TowerConstants.IsGroundContainer(container));
			arrowUp.gameObject.SetActive(TowerConstants.IsAboveGroundContainer(container));

			// A container that is neither ground nor above ground leaves popupRect where it
			// already is.
			if (TowerConstants.IsGroundContainer(container))
			{
				popupRect.position = GetGroundPopupPosition();
			}

			if (TowerConstants.IsAboveGroundContainer(container))
			{
				popupRect.position = GetAboveGroundPopupPosition();
			}

			float leftWall = GetDistanceFromLeftWall();
			float rightWall = GetDistanceFromRightWall();

			// The distances are horizontal world-space gaps to the canvas edges. Example: a gap of
			// 50 to the left edge is under 60 but not under 40, so the content shifts right by 20,
			// while a gap of 30 shifts it by 30. The left edge is tested first, so a nudge to the
			// left only happens when the left gap is at least 60.
			if (leftWall < 60)
			{
				if (leftWall < 40)
				{
					content.position += new Vector3(mediumPopupContentOffset, 0);
				}
				else
				{
					content.position += new Vector3(smallPopupContentOffset, 0);
				}
			}
			else if (rightWall < 60)
			{
				if (rightWall < 40)
				{
					content.position += new Vector3(-mediumPopupContentOffset, 0);
				}
				else
				{
					content.position += new Vector3(-smallPopupContentOffset, 0);
				}
			}

			if (achievementManager != null)
			{
				if (item.itemId.ToLower().Contains("container"))
				{
					List<string> items = new List<string>();
					// Objects with no TowerItem in their children are skipped, so the list holds
					// ids only for filled slots.
					foreach (GameObject go in allItemsForSlot)
					{
						TowerItem containerItem = go.GetComponentInChildren<TowerItem>();
						if (containerItem != null)
						{
							items.Add(containerItem.itemId);
						}
					}
					Achievement mostImportantAchievementForSlot = achievementManager.GetMostRelevantAchievementForSlot(items);
					SetTextFromAchievement(mostImportantAchievementForSlot, false);
				}
				else
				{
					// Single items pass true below, so a found achievement shows only its required
					// amount and a missing one shows the localized unlocked text.
					Achievement mostImportantAchievementForItem = achievementManager.GetAchievementForItemId(item.itemId);
					SetTextFromAchievement(mostImportantAchievementForItem, true);
				}

			}
			else
			{
				SetTextFromAchievement(null, false);
			}
		}

		private void SetTextFromAchievement(Achievement achievement, bool complete)
		{
			if (achievement != null)
			{
				nameText.text = achievement.GetTitleAsString();

				if (complete)
				{
					progressText.text = achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
				}
				else if (achievement.GetUICurrentAmount() == achievement.condition.GetDefaultValue()) {
					progressText.text = "N/A / " + achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
				}
				else
				{
					progressText.text = achievement.GetUICurrentAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US) + " / " + achievement.GetUIRequiredAmount().DoubleToShortStringSmallLocalized(FormattingUtils.EN_US);
				}
				

				defaultText.text = string.Empty;
			}
			else
			{
				nameText.text = string.Empty;
				progressText.text = string.Empty;
				defaultText.text = complete ? Language.Get("UNLOCKED_TEXT") : "N/A";

			}
		}

		private Vector3 GetGroundPopupPosition()
		{
			Vector3 finalPosition = Vector3.zero;

			Vector3[] containerRect = new Vector3[4];
			itemContainer.GetComponent<RectTransform>().GetWorldCorners(containerRect);

			// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 1
			// and 2 average to the middle of the container's top edge; the popup sits popupOffset
			// above that point.
			finalPosition += containerRect[1];
			finalPosition += containerRect[2];
			finalPosition /= 2;
			finalPosition += new Vector3(0, popupOffset, 0);

			return finalPosition;
		}

		private Vector3 GetAboveGroundPopupPosition()
		{
			Vector3 finalPosition = Vector3.zero;

			Vector3[] containerRect = new Vector3[4];
			itemContainer.GetComponent<RectTransform>().GetWorldCorners(containerRect);

			// Corners 0 and 3 average to the middle of the bottom edge, and the popup sits
			// popupOffset below it.
			finalPosition += containerRect[0];
			finalPosition += containerRect[3];
			finalPosition /= 2;
			finalPosition += new Vector3(0, -popupOffset, 0);

			return finalPosition;
		}

		private float GetDistanceFromLeftWall()
		{
			float distance = 0;

			Transform canvas = layout.transform.parent;
			Vector3[] canvasRect = new Vector3[4];
			canvas.GetComponent<RectTransform>().GetWorldCorners(canvasRect);
			Vector3 leftWall = canvasRect[0];

			// Both points share the popup's y, so the distance reduces to the absolute x gap
			// between the popup and the canvas's left edge.
			Vector2 positionLeft = new Vector2(leftWall.x, popupRect.position.y);
			Vector2 positionPopup = new Vector2(popupRect.position.x, popupRect.position.y);
			distance = Vector2.Distance(positionLeft, positionPopup);

			return distance;
		}

		private float GetDistanceFromRightWall()
		{
			float distance = 0;

			Transform canvas = layout.transform.parent;
			Vector3[] canvasRect = new Vector3[4];
			canvas.GetComponent<RectTransform>().GetWorldCorners(canvasRect);
			// Corner 3 is the bottom-right corner, which supplies the x of the right edge.
			Vector3 rightWall = canvasRect[3];

			Vector2 positionLeft = new Vector2(rightWall.x, popupRect.position.y);
			Vector2 positionPopup = new Vector2(popupRect.position.x, popupRect.position.y);
			distance = Vector2.Distance(positionLeft, positionPopup);

			return distance;
		}

	}
}
