/*
 * Adds a language selector prefab to a settings modal when the modal attaches, and returns it to
 * its pool when the modal detaches. Only the attach and detach callbacks do anything. The request
 * goes out as a SlotChannel.AttachPrefab event; its callback initializes the dropdown with
 * settingsViewModel and keeps the spawned object in selectorGO so detach can release it.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Tower.Menu;
using UnityEngine;

namespace Jalbelio.LanguageSelection
{
    public class LanguageOptionsModalAttacher : LanmeLia, IModalEventListener
    {
        #region Public vars

        /// <summary>
        /// Passed to LanguageSelectorDropdown.InitToggle when the selector prefab arrives.
        /// </summary>
        public ExtendedSettingsModal settingsViewModel;

        #endregion
        
        #region Private vars

        private GameObject selectorGO;

        /// <summary>
        /// Slugs sent with the AttachPrefab request; resourceSlug fills two of its arguments.
        /// </summary>
        private string skinSlug = "LanguageSelector";
        private string resourceSlug = "language_selector_toggle";

        #endregion


        #region ModalCallbacks

        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {
            AttachToggle();
        }

        public void AtModalShow(ModalChannel.AtModalShow e)
        {
        }

        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {
        }

        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {
        }

        public void AtModalHide(ModalChannel.AtModalHide e)
        {
        }

        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {
            // Nothing is released if the prefab never arrived or has no IPoolRelease component.
            if (selectorGO != null)
            {
                IPoolRelease poolRelease = selectorGO.GetComponent<IPoolRelease>();
                if (poolRelease != null)
                {
                    poolRelease.ReleaseObject();
                }
            }
        }

        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {
        }

        public void AtModalExit(ModalChannel.AtModalExit e)
        {
        }

        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {
        }

        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {
        }

        #endregion

        #region Private methods
        
        private void AttachToggle()
        {
            EventBus.Instance.Publish(new SlotChannel.AttachPrefab(
                skinSlug,
                resourceSlug,
                resourceSlug,
                (GameObject go) =>
                {
                    // A null object means no prefab was supplied; selectorGO stays unset and
                    // detach skips the release.
                    if (go == null)
                    {
                        return;
                    }

                    LanguageSelectorDropdown languageSelectorDropdown = go.GetComponent<LanguageSelectorDropdown>();
                    if (languageSelectorDropdown != null)
                    {
                        // The dropdown is initialized before the object is activated; a prefab
                        // without a LanguageSelectorDropdown is still kept and shown.
                        languageSelectorDropdown.InitToggle(settingsViewModel);    
                    }

                    selectorGO = go;
                    selectorGO.SetActive(true);
                }, gameObject
                , true
            ));

            
        }
        
        #endregion
    }
}
