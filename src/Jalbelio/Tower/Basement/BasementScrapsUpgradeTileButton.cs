/*
 * Shows the scraps cost of upgrading one inventory item on a clickable tile and swaps its idle and
 * attract visuals by interactability. Init must run first, because it caches the Button that
 * SetInteractable uses.
 */
using Jalbelio.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
    public class BasementScrapsUpgradeTileButton : LanmeLia {
    
    	public GameObject attractAnimationHolder;
    	public GameObject defaultTextHolder;
    	public GameObject freeTextHolder;
    	public Text costText;
    	public GameObject defaultIconHolder;
    	public GameObject animatedIconHolder;
    
    	Button myButton;
    
    	public void Init(Action clickCallback) {
    		myButton = GetComponent<Button>();
    		// The null check runs on every click, so a null callback leaves clicks doing nothing
    		// rather than throwing.
    		myButton.onClick.AddListener(() => {
    			if (clickCallback != null) {
    				clickCallback();
    			}
    		});
    	}
    
    	public void UpdateUI(BasementPlayerStorage.InventoryItem item) {
    		int cost = BasementPlayerStorage.Instance.upgradeManager.GetRequiredCurrency(item);
    		costText.text = cost.ToString();
    		// A cost of 0 or less shows the free label instead of the cost text; for example cost
    		// 0 shows free, cost 5 shows "5".
    		freeTextHolder.SetActive(cost <= 0);
    		defaultTextHolder.SetActive(cost > 0);
    	}
    
    	public void SetInteractable(bool interactable) {
    		bool active = true;
    		myButton.interactable = interactable;
    		attractAnimationHolder.SetActive(interactable == active);
    		defaultIconHolder.SetActive(!interactable);
    		animatedIconHolder.SetActive(interactable == active);
    	}
    }
}
