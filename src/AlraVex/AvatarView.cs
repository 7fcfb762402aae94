/*
 * Extends the base avatar view with a country flag, a loading indicator, highlight and glow
 * overlays, and a mask around the photo. Child objects are found by name once in Init. The flag
 * follows the player's country both on attach and when its integer "country" property changes, and
 * it shows or hides together with the photo. AttachModelWithDelay hides the photo, waits in a
 * coroutine, then reveals it. Reset returns every overlay to its idle state so the view can be
 * reused from the pool.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Jalbelio.Events;
using BestHTTP;

namespace AlraVex
{
    public class AvatarView : BaseAvatarView
    {
        protected GameObject flagGO = null;
        public int FlagWidth = 14;
        public int FlagHeight = 22;

        private Image avatarMaskImage;
        private Sprite avatarMaskDefaultImage;
        private Mask avatarMask;
        private RawImage ui_flag;
        private GameObject loadingGO;
        private GameObject hightlightGO;
        private GameObject glowGO;

        /// <summary>
        /// Set after the first lookup so repeated Init calls skip the Find calls (base AttachModel
        /// calls Init every time); base.Init still runs first on each call.
        /// </summary>
        private bool inited = false;

        protected override void Init()
        {
            base.Init();
            if (inited)
            {
                return;
            }

            avatarMaskImage = transform.Find("PhotoMask").GetComponent<Image>();
            // The mask's starting sprite is remembered so Reset can restore it.
            avatarMaskDefaultImage = avatarMaskImage.sprite;
            avatarMask = transform.Find("PhotoMask").GetComponent<Mask>();
            loadingGO = transform.Find("Loading").gameObject;
            hightlightGO = transform.Find("Hightlight").gameObject;
            flagGO = transform.Find("FlagMask").gameObject;
            glowGO = transform.Find("Glow").gameObject;
            // The first RawImage under the flag object, including inactive ones, receives the flag
            // texture.
            ui_flag = flagGO.GetComponentsInChildren<RawImage>(true)[0];

            inited = true;
        }

        public override void AttachModel(Player newModel)
        {
            base.AttachModel(newModel);
            UpdateFlagWith(playerModel.GetCountry());
        }

        protected override void SetActualAvatarVisible(bool newValue)
        {
            base.SetActualAvatarVisible(newValue);
            SetFlagVisible(newValue);
        }

        protected virtual void SetFlagVisible(bool newValue)
        {
            // A country of 0 means no flag, so the flag object is left untouched rather than
            // shown.
            if (playerModel != null && playerModel.GetCountry() != 0)
            {
                flagGO.SetActive(newValue);
            }
        }

        public void SetLoadingVisible(bool isVisible)
        {
            // Looked up lazily because Reset and other callers may reach this before Init has run.
            if (loadingGO == null) {
                loadingGO = transform.Find("Loading").gameObject;
            }
            loadingGO.SetActive(isVisible);
        }
        public void AttachModelWithDelay(Player newModel, float loadingTime, BoardChannel.AtFinish finishLoadingCallback, bool loadAnimation = false)
        {
            // The model is attached right away, but the photo stays hidden, optionally behind the
            // loading indicator, until the coroutine finishes; the callback then receives true.
            AttachModel(newModel);
            SetActualAvatarVisible(false);
            if(loadAnimation)
            {
                SetLoadingVisible(true);
            }

         
            StartCoroutine(LoadThenCallback(loadingTime, finishLoadingCallback));
        }

        private IEnumerator LoadThenCallback(float loadingTime, BoardChannel.AtFinish finishLoadingCallback)
        {
            //Wait some delay before load
            yield return new WaitForSeconds(loadingTime);

            //Check the Player still exist
            if(finishLoadingCallback != null && playerModel != null)
            {
                // Reset stops all coroutines, so a recycled view never gets here. The null check
                // covers a player cleared by ReleaseObjectDelayed before the wait ends, in which
                // case SetActualAvatarVisible also does nothing.
                finishLoadingCallback(true);
            }
            SetLoadingVisible(false);
            SetActualAvatarVisible(true);
        }
        protected override void AtPlayerPropertyIntChanged(PrivateChannel.PropertyUpdate<int> e)
        {
            base.AtPlayerPropertyIntChanged(e);
            if (e.name == "country")
            {
                UpdateFlagWith(e.newValue);
            }
        }

        protected virtual void UpdateFlagWith(int newFlag)
        {
            // A nonzero country shows the flag and loads its image from a path built from the id,
            // sized FlagWidth by FlagHeight; country 250 gives Images/flags/flag_250. A failed
            // load is logged and keeps the previous texture, and country 0 hides the flag.
            if (newFlag != 0)
            {
                flagGO.SetActive(true);
                if (ui_flag == null)
                {
                    Logger.Error("av-- UpdateFlagWith cannot find GO flag " + gameObject.name + " in " + transform.parent.gameObject.name);
                    return;
                }
                Texture2D tex = null;
                try
                {
                    tex = ImageUtil.LoadTextureFromBytes(GetFlagByCountryID(newFlag), FlagWidth, FlagHeight);
                }
                catch (UnityException ex)
                {
                    Logger.Exception(ex);
                }
                if (tex == null)
                {
                    Logger.Error("av-- Flag texture is null for country " + newFlag);
                }
                else
                {
                    ui_flag.texture = tex;
                }
            }
            else
            {
                flagGO.SetActive(false);
            }
        }

        protected override void SetRealAvatar(Texture tex)
        {
            // A null texture is rejected before the base call. Otherwise both the mask image and
            // the Mask component are turned on, so the downloaded texture is clipped to the mask.
            if (tex == null)
            {
                Debug.LogError("SetRealAvatar with a null texture :|");
                return;
            }

            base.SetRealAvatar(tex);

            try
            {
                avatarMaskImage.enabled = true;
                avatarMask.enabled = true;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }


        private string GetFlagByCountryID(int countryID)
        {
            return "Images/flags/flag_" + countryID;
        }

        public void SetHightlight(bool newValue)
        {
            if (hightlightGO != null)
            {
                hightlightGO.SetActive(newValue);
            }

        }
        
        public void SetGlow(bool newValue)
        {
            if (glowGO != null)
                {
                glowGO.SetActive(newValue);
            }

        }

        public void SetMask(bool newValue)
        {
            // This toggles the whole mask object, not just the Image component that SetRealAvatar
            // enables.
            if (avatarMaskImage == null)
            {
                avatarMaskImage = transform.Find("PhotoMask").GetComponent<Image>();
            }

            avatarMaskImage.gameObject.SetActive(newValue);

        }

        protected override void Reset()
        {
            // Leaves glow, highlight and loading off, the mask object active with its original
            // sprite, and the flag hidden with no texture.
            base.Reset();

            SetGlow(false);
            SetHightlight(false);
            SetLoadingVisible(false);
            SetMask(true);

            if (flagGO != null)
            {
                flagGO.SetActive(false);
            }

            if (avatarMaskImage != null)
            {
                avatarMaskImage.sprite = avatarMaskDefaultImage;
            }

            if (ui_flag != null)
            {
                ui_flag.texture = null;
            }
        }
    }
}
