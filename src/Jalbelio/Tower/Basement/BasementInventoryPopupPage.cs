/*
 * Base class for the per-item popup pages. Each subclass names its item through GetItemType and
 * writes its text in UpdateUI. Shared helpers read BasementPlayerStorage after GetStorage has
 * cached it, and paragraphSeparator joins text blocks with a blank line between them.
 */
using Jalbelio.Base;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement {
    public abstract class BasementInventoryPopupPage : LanmeLia {

        /// <summary>
        /// Power symbol placed into localized strings through the "power_icon" placeholder.
        /// </summary>
        protected const char powerSymbol = '⅔';

        /// <summary>
        /// Localization key for the upgrade cap message. Pages fill its placeholders when
        /// CanUpgrade is false.
        /// </summary>
        protected const string capTextKey = "REACH_FLOOR_TO_UPGRADE";

        protected BasementPlayerStorage basementstorage;
        protected BasementMHModule module;

        /// <summary>
        /// Two newlines, which leave one blank line between paragraphs.
        /// </summary>
        protected string paragraphSeparator = Environment.NewLine + Environment.NewLine;

        public Text text;

        public abstract void UpdateUI();

        public abstract BasementPlayerStorage.InventoryItem GetItemType();

        /// <summary>
        /// Needs GetStorage to have run first, or basementstorage is null. Passes the current round
        /// to the upgrade manager.
        /// </summary>
        protected bool CanUpgrade() {
            return basementstorage.upgradeManager.CanUpgrade(GetItemType(), basementstorage.round);
        }

        protected bool HasGeneratorParts() {
            // True when the stored parts equal or exceed the cost. Example: cost 3 with 3 parts
            // gives true.
            int cost = basementstorage.upgradeManager.GetRequiredCurrency(GetItemType());
            return basementstorage.generatorParts >= cost;
        }

        /// <summary>
        /// Every page that reads storage calls this at the start of UpdateUI.
        /// </summary>
        protected void GetStorage() {
            basementstorage = BasementPlayerStorage.Instance;
            module = GetMHModule<BasementMHModule>();
        }
    }
}
