/*
 * Drives an expandable language picker. A click runs a chain of animations in which each
 * completion callback starts the next stage: opening goes width, height, button creation, then
 * fade-in, and closing goes fade-out, height, then width. The animationRunning and
 * selectorExpanded flags are shared by every stage and gate both clicks and bus events, so only
 * one transition runs at a time. InitToggle must run first, because it stores the settings view,
 * the original parent and the selector instance, and attaches the current-language button.
 * Choosing a language closes the picker, switches the language and updates that button, and
 * ReleaseObject undoes the setup before pooling.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.LanguageSelection;
using static Jalbelio.Navigation.Manager;
using Jalbelio.Tower.Menu;
using AlraVex;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.LanguageSelection
{
    public class LanguageSelectorDropdown : LanmeLia, IPoolRelease
    {
        /// <summary>
        /// Rotated to 180 degrees on Z while open and back to 0 when closing.
        /// </summary>
        public Image expandIcon;
        public GameObject expandableContent;
        public GameObject languageSelectorHolder;
        /// <summary>
        /// Searched by GetSpriteForCountryCode, so every code shown needs an entry here or the
        /// lookup throws.
        /// </summary>
        public LanguageSelectorMapping languageMapping;

        private LanguageSelectionButton currentLanguageButton;
        private ExtendedSettingsModal settingsViewModel;
        private LanguageSelector languageSelector;
        /// <summary>
        /// True from the start of DoAnimation until OnFadeInComplete or OnRetractWidthComplete,
        /// blocking clicks and bus events mid-transition.
        /// </summary>
        private bool animationRunning;
        /// <summary>
        /// Set only at the end of a chain, so it still reads false while opening and true while
        /// closing.
        /// </summary>
        private bool selectorExpanded;
        /// <summary>
        /// The selector returns to this Transform when closing, after being lifted under the
        /// settings view on opening.
        /// </summary>
        private Transform originalParent;
        /// <summary>
        /// Slot holders built on each opening; ClearSlots destroys them and empties the list on
        /// each closing.
        /// </summary>
        private List<GameObject> slotsGOList = new List<GameObject>();

        /// <summary>
        /// Animation names passed to AnimationHelper for all children of expandableContent, one per
        /// stage of the chain.
        /// </summary>
        private string expandWidthAnimation = "EXPAND_SELECTOR_WIDTH";
        private string expandHeightAnimation = "EXPAND_SELECTOR_HEIGHT";
        private string retractWidthAnimation = "RETRACT_SELECTOR_WIDTH";
        private string retractHeightAnimation = "RETRACT_SELECTOR_HEIGHT";
        private string fadeInAnimation = "FADE_IN_LANGUAGE_HOLDER";
        private string fadeOutAnimation = "FADE_OUT_LANGUAGE_HOLDER";

        private string skinSlug = "LanguageSelector";
        private string resourceSlug = "language_selector_button";
        private string currentLanguageSlug = "current_language_button";

        /// <summary>
        /// Captured in Awake so ReleaseObject can restore it before the object goes back to the
        /// pool.
        /// </summary>
        private string originalName = string.Empty;

        #region Initialization

        /// <summary>
        /// Unity Awake method
        /// </summary>
        void Awake()
        {
            // Only the first Awake records the name; later calls keep that first value.
            if (string.IsNullOrEmpty(originalName))
            {
                originalName = name;
            }
        }

        /// <summary>
        /// Initializes the binding with the game object controlling toggle
        /// </summary>
        /// <param name="settingsView"></param>
        public void InitToggle(ExtendedSettingsModal settingsView)
        {
            settingsViewModel = settingsView;
            // Must be read before the first opening, since closing reparents back to this
            // Transform.
            originalParent = gameObject.transform.parent.transform;
            // AddLanguageButtons, AddCurrentLanguage and AtLanguageSelector all check this for
            // null before use.
            languageSelector = (LanguageSelector)LanguageSelector.Instance;
            AddListeners();
            AddCurrentLanguage();
        }

        #endregion

        #region External methods

        public void AddListeners()
        {
            EventBus.Instance.AddListener<UserProfileSettingsChannel.LanguageSelector>(this, AtLanguageSelector);
            EventBus.Instance.AddListener<ExtendedSettingsChannel.SettingsInputBlockerClicked>(this, AtInputBlockerClicked);
        }

        public void OnSelectorClicked()
        {
            DoAnimation();
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// First opening step: once the width finishes, start the height expansion.
        /// </summary>
        public void OnExpandWidthComplete()
        {
            AnimationHelper.StartAllAnimationsInChildren(expandableContent, expandHeightAnimation);
        }

        /// <summary>
        /// Invoked after the animation finishes
        /// </summary>
        public void OnExpandHeightComplete()
        {
            // Buttons are built only after both expansion stages end, and AddLanguageButtons
            // starts the fade-in itself.
            AddLanguageButtons();
        }

        /// <summary>
        /// Invoked after animation finishes
        /// </summary>
        public void OnRetractWidthComplete()
        {
            // Last closing stage: clearing both flags lets the next click open the picker again.
            selectorExpanded = false;
            animationRunning = false;
        }

        /// <summary>
        /// Invoked after animation finishes
        /// </summary>
        public void OnRetractHeightComplete()
        {
            // Closing runs height before width, the reverse of opening.
            AnimationHelper.StartAllAnimationsInChildren(expandableContent, retractWidthAnimation);
        }

        public void OnFadeInComplete()
        {
            // Last opening stage; from here a click, a blocker click or a language choice starts
            // the closing chain.
            selectorExpanded = true;
            animationRunning = false;
        }

        public void OnFadeOutComplete()
        {
            // Second closing stage: after the fade-out, retract the height.
            AnimationHelper.StartAllAnimationsInChildren(expandableContent, retractHeightAnimation);
        }

        #endregion

        #region Animation

        private void DoAnimation()
        {
            // Ignored while a transition runs, so repeated clicks cannot start two chains.
            if (!animationRunning)
            {
                animationRunning = true;
                if (!selectorExpanded)
                {
                    // Turns the settings input blocker on, passing this object's name;
                    // AtInputBlockerClicked closes the picker when that blocker reports a click.
                    EventBus.Instance.Publish(new ExtendedSettingsChannel.SetSettingsInputBlocker(true, false, name));
                    // Lifted under the settings view and made the last sibling so the open list
                    // draws above the other settings content.
                    ChangeSelectorParent(settingsViewModel.transform);
                    expandIcon.gameObject.transform.eulerAngles = new Vector3(0f, 0f, 180f);
                    AnimationHelper.StartAllAnimationsInChildren(expandableContent, expandWidthAnimation);
                }
                else
                {
                    // Language buttons are destroyed at once, before the fade-out begins.
                    ClearSlots();
                    EventBus.Instance.Publish(new ExtendedSettingsChannel.SetSettingsInputBlocker(false, false, name));
                    ChangeSelectorParent(originalParent);
                    expandIcon.gameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                    AnimationHelper.StartAllAnimationsInChildren(expandableContent, fadeOutAnimation);
                }
            }
        }

        #endregion

        #region Language buttons

        private void AddLanguageButtons()
        {
            try
            {
                // Logs and returns before any slot is made.
                if (languageSelector == null)
                {
                    Logger.Error("Language selector is null!");
                    return;
                }

                string currentLanguageCode = UserProfileSettings.LanguageSelectorSetting;

                string[] orderedLanguages = languageSelector.GetOrderedLanguages();
                foreach (string languageCode in orderedLanguages)
                {
                    // The current language is already shown by currentLanguageButton, so it is
                    // skipped; with EN, FR, DE ordered and FR current, slots are made for EN and
                    // DE only.
                    if (languageCode == currentLanguageCode) continue;

                    // Each slot is a bare RectTransform object named like
                    // language_selector_button_de, whose label matches the prefab id requested
                    // below.
                    GameObject obj = new GameObject();
                    obj.AddComponent<RectTransform>();
                    obj.name = resourceSlug + "_" + languageCode.ToLower();
                    obj.transform.SetParent(languageSelectorHolder.transform);
                    GameObjectHelper.ResetLocalPositionScaleRotation(obj, false);
                    Slot slot = obj.AddComponent<Slot>();
                    slot.labels = new string[] { resourceSlug + "_" + languageCode.ToLower() };
                    // Tracked so ClearSlots can destroy it when closing.
                    slotsGOList.Add(obj);

                    // The foreach variable is fresh on each iteration, so each callback sets the
                    // language it was built for; unlike the current-language button, these buttons
                    // get input enabled.
                    EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, resourceSlug, resourceSlug + "_" + languageCode.ToLower(), (attachedGo) =>
                    {
                        if (attachedGo != null)
                        {
                            var button = attachedGo.GetComponent<LanguageSelectionButton>();
                            if (button != null)
                            {
                                button.SetLanguage(languageCode, GetSpriteForCountryCode(languageCode));
                                button.SetInputEnabled(true);
                                GameObjectHelper.StretchToParent(button.gameObject);
                            }
                        }
                    }, languageSelectorHolder, true));
                }
                // Started after all attach requests are published; OnFadeInComplete then marks the
                // picker open.
                AnimationHelper.StartAllAnimationsInChildren(expandableContent, fadeInAnimation);
            }
            catch (Exception e)
            {
                // Any exception while building the buttons is logged by message only.
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Adds selected button
        /// </summary>
        private void AddCurrentLanguage()
        {
            if (languageSelector == null)
            {
                Logger.Error("Language selector is null!");
                return;
            }
            // Attaches the current-language prefab under this object itself, with input disabled
            // so it only displays the choice.
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(skinSlug, resourceSlug, currentLanguageSlug, (attachedGo) =>
            {
                if (attachedGo != null)
                {
                    currentLanguageButton = attachedGo.GetComponent<LanguageSelectionButton>();
                    if (currentLanguageButton != null)
                    {
                        currentLanguageButton.SetLanguage(UserProfileSettings.LanguageSelectorSetting, GetSpriteForCountryCode(UserProfileSettings.LanguageSelectorSetting));
                        currentLanguageButton.SetInputEnabled(false);
                        GameObjectHelper.StretchToParent(currentLanguageButton.gameObject);
                    }
                }
            }, gameObject, false));
        }

        #endregion

        #region Events

        private void AtLanguageSelector(UserProfileSettingsChannel.LanguageSelector ev)
        {
            // Acts only on a fully open, idle picker, so DoAnimation here takes the closing
            // branch.
            if (!animationRunning && selectorExpanded)
            {
                DoAnimation();

                if(languageSelector != null)
                {
                    // The language switches after closing has begun; ev.languageSelected also
                    // drives the flag lookup below, which throws when it has no mapping.
                    languageSelector.SwitchLanguage(ev.languageSelected);
                }

                if (currentLanguageButton != null)
                {
                    // The button's flag is disabled before SetLanguage assigns the new code and
                    // sprite.
                    currentLanguageButton.DisableFlag();
                    currentLanguageButton.SetLanguage(ev.languageSelected, GetSpriteForCountryCode(ev.languageSelected));
                }
            }
        }

        private void AtInputBlockerClicked(ExtendedSettingsChannel.SettingsInputBlockerClicked ev)
        {
            // Same guard as a language choice: a blocker click closes the picker only when it is
            // open and idle.
            if (!animationRunning && selectorExpanded)
            {
                DoAnimation();
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Changes the parent of the game object
        /// </summary>
        /// <param name="parent"></param>
        private void ChangeSelectorParent(Transform parent)
        {
            gameObject.transform.SetParent(parent);
            // Makes it the last child so it is drawn over its new siblings.
            gameObject.transform.SetAsLastSibling();
        }

        private void ClearSlots()
        {
            if (slotsGOList != null)
            {
                foreach (GameObject go in slotsGOList)
                {
                    // The button attached into each slot gets its own ReleaseObject call before
                    // the slot object is destroyed.
                    LanguageSelectionButton btn = go.GetComponentInChildren<LanguageSelectionButton>();
                    if (btn != null)
                    {
                        btn.ReleaseObject();
                    }
                    Destroy(go);
                }
                // Emptied so the next opening starts with a fresh list.
                slotsGOList.Clear();
            }
        }

        /// <summary>
        /// Returns the correct sprite for the country flag
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        private Sprite GetSpriteForCountryCode(string countryCode)
        {
            // Linear search that returns the first entry whose countryID equals the code exactly;
            // for DE it returns that entry's flag.
            foreach (var language in languageMapping.languages)
            {
                if (language.countryID == countryCode)
                {
                    return language.countryFlag;
                }
            }
            // An unknown code throws rather than returning null.
            throw new UnityException("No flag found for country code: " + countryCode);
        }
        #endregion

        #region Releasing

        public void ReleaseObject()
        {
            try
            {
                // Unity's overloaded equality makes a destroyed component compare equal to null,
                // so a release after destruction does nothing.
                if (this == null)
                {
                    return;
                }

                ClearSlots();
                name = originalName;
                // Removes every listener registered with this object, so a pooled instance no
                // longer reacts to language or blocker events.
                EventBus.Instance.RemoveAllListeners(this);
                PoolManager.ReleaseObject(gameObject);
            }
            catch (Exception e)
            {
                // Failures during release are logged, not rethrown.
                Debug.LogException(e);
            }
            
        }


        #endregion
    }
}
