/*
 * One inventory grid tile. The modal gives it item details and a status. The tile then shows one
 * of three containers: locked with unlock floor text, disabled with description and unlock text,
 * or unlocked with title and description. The generator item shows an attached generator visual in
 * place of its sprite. Only unlocked tiles respond to clicks, which open the item popup.
 * ReleaseObject restores the tile for reuse and returns it to the pool.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement {
    public class BasementInventoryTile : LanmeLia, IPointerClickHandler, IPoolRelease {

        /// <summary>
        /// Same symbol as the popup pages use, added directly into the description strings.
        /// </summary>
        protected const char powerSymbol = '⅔';
        protected const string maxLocalizationKey = "MAX";

        #region data

        public Image inventoryItemImage;
        public Text inventoryItemTitle;
        public Text inventoryItemDetails;

        public Image inventoryItemDisabledImage;
        public Text inventoryItemDisabledTitle;
        public Text inventoryItemDisabledDetails;

        public Text inventoryItemLockedDetails;

        public GameObject lockedContainer;
        public GameObject disabledContainer;
        public GameObject unlockedContainer;

        /// <summary>
        /// Set by SetInventoryItem. The click handler reads both fields, and UpdateUI switches on
        /// status.
        /// </summary>
        BasementInventoryModal.InventoryItemDetails myItem;
        BasementPlayerStorage.InventoryItemStatus status;

        #endregion

        BasementPlayerStorage basementStorage;
        /// <summary>
        /// The attached generator visual, kept so ReleaseObject can destroy it.
        /// </summary>
        GameObject generator;

        private void Start() {
            Init();
        }

        /// <summary>
        /// Safe to call repeatedly. The singleton is cached only once, whether this runs from Start
        /// or from the modal's callback.
        /// </summary>
        public void Init() {
            if (basementStorage == null) {
                basementStorage = BasementPlayerStorage.Instance;
            }
        }

        /// <summary>
        /// The status arrives from outside. The tile does not work it out itself.
        /// </summary>
        public void SetInventoryItem(BasementInventoryModal.InventoryItemDetails item, BasementPlayerStorage.InventoryItemStatus status) {
            myItem = item;
            this.status = status;
            UpdateUI();
        }

        private void UpdateUI() {
            // Each case turns on exactly one of the three containers.
            switch(status) {
                case BasementPlayerStorage.InventoryItemStatus.Locked:
                    unlockedContainer.SetActive(false);
                    disabledContainer.SetActive(false);
                    lockedContainer.SetActive(true);
                    inventoryItemLockedDetails.text = GetItemUnlockText(myItem);
                    break;
                case BasementPlayerStorage.InventoryItemStatus.Disabled:
                    unlockedContainer.SetActive(false);
                    disabledContainer.SetActive(true);
                    lockedContainer.SetActive(false);

                    // A disabled tile puts the item description where the title would go, with the
                    // unlock floor text below it.
                    inventoryItemDisabledTitle.text = GetItemDescription(myItem.itemType);
                    inventoryItemDisabledDetails.text = GetItemUnlockText(myItem);
                    // Generator tiles hide the sprite image and attach a generator visual instead.
                    // The last flag to MakeGenerator is true here and false in the unlocked case.
                    if (myItem.itemType != BasementPlayerStorage.InventoryItem.Generator) {
                        inventoryItemDisabledImage.sprite = myItem.disabledSprite;
                        inventoryItemDisabledImage.SetNativeSize();
                    } else {
                        inventoryItemDisabledImage.gameObject.SetActive(false);
                        AttachGenerator().MakeGenerator(BasementPlayerStorage.Instance.generatorParts,false,true);
                    }
                    break;
                case BasementPlayerStorage.InventoryItemStatus.Unlocked:
                    unlockedContainer.SetActive(true);
                    disabledContainer.SetActive(false);
                    lockedContainer.SetActive(false);

                    inventoryItemTitle.text = BasementLocalizations.GetInventoryItemTitle(myItem.itemType);
                    inventoryItemDetails.text = GetItemDescription(myItem.itemType);
                    if (myItem.itemType != BasementPlayerStorage.InventoryItem.Generator) {
                        inventoryItemImage.sprite = myItem.sprite;
                        inventoryItemImage.SetNativeSize();
                    } else {
                        inventoryItemImage.gameObject.SetActive(false);
                        AttachGenerator().MakeGenerator(BasementPlayerStorage.Instance.generatorParts,false,false);
                    }
                    break;
            }
        }

        /// <summary>
        /// returnValue starts as null and is assigned inside the callback. The callback also stores
        /// the visual's GameObject in generator.
        /// </summary>
        private BasementInventoryGeneratorMaker AttachGenerator() {
            BasementInventoryGeneratorMaker returnValue = null;
            BasementPrefabHelper.AttachGeneratorPrefab("basement_generator_maker", delegate (BasementInventoryGeneratorMaker gm) {
                generator = gm.gameObject;
                returnValue = gm;
            }, gameObject);
            return returnValue;
        }

        /// <summary>
        /// Builds short stat lines. Example: maxHealthPoints 10 gives "10", the power symbol, then
        /// the localized "MAX". Generator parts 2 of 5 give "2 / 5".
        /// </summary>
        private string GetItemDescription(BasementPlayerStorage.InventoryItem itemType) {
            switch (itemType) {
                case BasementPlayerStorage.InventoryItem.Lamp:
                    return basementStorage.maxHealthPoints + " " + powerSymbol + " " + Language.Get(maxLocalizationKey);
                case BasementPlayerStorage.InventoryItem.Battery:
                    return "+" + basementStorage.healthPointsFromItem + " " + powerSymbol;
                case BasementPlayerStorage.InventoryItem.Generator:
                    return basementStorage.generatorParts + " / " + basementStorage.maxGeneratorParts;
                case BasementPlayerStorage.InventoryItem.Charger:
                    return "+" + basementStorage.healthPointRegeneration + " " + powerSymbol;
                case BasementPlayerStorage.InventoryItem.PowerLoss:
                    // Zero power loss is shown without a sign, and any other value gets a leading
                    // minus. Example: 3 becomes "-3" followed by the symbol.
                    if (basementStorage.powerLoss == 0) {
                        return basementStorage.powerLoss + " " + powerSymbol;
                    } else {
                        return "-" + basementStorage.powerLoss + " " + powerSymbol;
                    }
                case BasementPlayerStorage.InventoryItem.Checkpoint:
                    return BasementLocalizations.GetInventoryCheckpointInfo(basementStorage.GetNewFloorAfterLoss());

                default:
                    // Reached by any item type with no case here.
                    throw new UnityException("Unknown description for " + itemType.ToString());
            }
        }

        private string GetItemUnlockText(BasementInventoryModal.InventoryItemDetails item) {
            // Shared by the locked and disabled states. The floor comes from
            // GetFloorUnlockForItem.
            return BasementLocalizations.GetUnlocksAtFloor(basementStorage.GetFloorUnlockForItem(item.itemType));
        }

        #region IPointerClickHandler
        public void OnPointerClick(PointerEventData e) {
            // Locked and disabled tiles ignore clicks, with no sound.
            if(status != BasementPlayerStorage.InventoryItemStatus.Unlocked) {
                return;
            }

            EventBus.Instance.Publish(new SoundChannel.ButtonClickSoundEvent());

            // Announces the popup on the basement channel before asking navigation to open it as a
            // modal with this tile's item details.
            EventBus.Instance.Publish(new BasementChannel.InventoryPopupOpened(myItem.itemType));
            EventBus.Instance.Publish(new Navigation.NavigationChannel.Open(new BasementNavigationChannel.InventoryPopupScreen(Navigation.Manager.ScreenType.Modal, myItem)));
        }
        #endregion

        #region IPoolRelease implementation

        /// <summary>
        /// Resets the images and containers for reuse. disabledContainer is not touched here.
        /// </summary>
        public void ReleaseObject() {
            inventoryItemImage.sprite = null;
            unlockedContainer.SetActive(false);
            lockedContainer.SetActive(false);
            // Both images are turned back on because the generator states hid one of them.
            inventoryItemDisabledImage.gameObject.SetActive(true);
            inventoryItemImage.gameObject.SetActive(true);
            EventBus.Instance.RemoveAllListeners(this);

            // The generator visual is destroyed, not pooled, and the reference is cleared.
            if (generator != null) {
                GameObject.Destroy(generator);
                generator = null;
            }
            PoolManager.ReleaseObject(gameObject);
        }
        #endregion
    }
}
