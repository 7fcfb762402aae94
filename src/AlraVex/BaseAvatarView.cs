/*
 * Shows a player's picture in a pooled UI element. Under the PhotoMask child it switches between a
 * RawImage for downloaded textures and an Image for built-in sprites. AttachModel first shows a
 * default sprite and subscribes to the player's property bus. It then replaces the sprite either
 * with a photo downloaded over HTTP (local or leaderboard players) or with a bundled opponent
 * sprite keyed by Facebook id. Later property changes can start new downloads, and responses for a
 * player no longer attached are dropped. Reset, ReleaseObject and ReleaseObjectDelayed undo this
 * state and return the object to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using BestHTTP;
using System;

namespace AlraVex
{
	public class BaseAvatarView : LanmeLia
	{
        protected Player playerModel; // optional
        public int AvatarWidth = 134;
        public int AvatarHeight = 134;
        protected string photoPath = string.Empty;
        public bool useCustomFBPictureSize = false;
        public bool hasMeRibbon = false;
        public Sprite[] defaultAvatars = null;

        protected GameObject avatarGO = null;
		protected RawImage avatarAsRaw = null;
		protected Image avatarAsImage = null;
        protected GameObject meRibbon = null;
        protected GameObject meRibbonBackground = null;

        /// <summary>
        /// Set by a failed download and consumed by the next finished download, which then shows
        /// the default avatar and clears it.
        /// </summary>
        protected bool couldNotLoadImage = false;

		/// <summary>
		/// Captured in Awake, before AttachModel renames the object, so recycled objects get their
		/// scene name back plus a suffix.
		/// </summary>
		string originalName = null;
		void Awake()
		{
			if (string.IsNullOrEmpty (originalName))
				originalName = gameObject.name;	
		}

		void Start()
		{
			base.Start ();

			Init();
		}
        protected virtual void Init()
        {
            try
            {
                // Unity reports a destroyed component as equal to null, so this check stops calls
                // that arrive after destruction.
                if (this == null)
                {
                    return;
                }

                // avatarGO doubles as the marker that Init has already run.
                if (avatarGO != null)
                {
                    // already initted.
                    return;
                }

                avatarGO = transform.Find("PhotoMask").gameObject;
                avatarAsRaw = transform.Find("PhotoMask/PhotoRaw").GetComponent<RawImage>();
                avatarAsImage = transform.Find("PhotoMask/PhotoImage").GetComponent<Image>();
                // Both ribbons start hidden; AttachModel shows them only for the local player.
                if (hasMeRibbon)
                {
                    meRibbon = this.transform.Find("MeRibbon").gameObject;
                    if (meRibbon != null)
                    {
                        meRibbon.SetActive(false);
                    }
                    meRibbonBackground = this.transform.Find("MeRibbonBackground").gameObject;
                    if (meRibbonBackground != null)
                    {
                        meRibbonBackground.SetActive(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing child makes Find return null and the chained call throw; the exception
                // is logged and any remaining lookups are skipped.
                Debug.LogException(ex);
            }
        }


        public virtual void AttachModel(Player newModel)
		{
			// The default sprite is shown before any download, so the view never stays empty.
			// Photos are fetched only for local or leaderboard players with a Facebook id and a
			// non-empty photo path; any other player with a Facebook id gets a bundled sprite.
			Init ();
			playerModel = newModel;
			gameObject.name = "Avatar " + newModel.GetFirstName();

			SetDefaultAvatar ();

			AttachListeners ();

			if (playerModel.isLocalPlayer || playerModel.isLdbPlayer)
			{
                if (playerModel.HasFacebookId() && playerModel.GetPhotoPath() != null &&  playerModel.GetPhotoPath().Length > 0)
				{
					photoPath = playerModel.GetPhotoPath();
					StartDownloadingPhoto();
				}
			}
			else
			{
                // kind of a workaround for fb throttling API calls.
                if (playerModel.GetFacebookId() != null) 
                {
                SetRealOpponentAvatar();
            }
			}

            if(hasMeRibbon) {
                if (playerModel.isLocalPlayer)
                {
                    if (meRibbon != null) { meRibbon.SetActive(true) ;}
                    if (meRibbonBackground != null) { meRibbonBackground.SetActive(true); }
                }
                else
                {
                    if (meRibbon != null) { meRibbon.SetActive(false); }
                    if (meRibbonBackground != null) { meRibbonBackground.SetActive(false); }
                }
            }
			SetActualAvatarVisible(true);
		}

		protected void AttachListeners ()
		{
			if (playerModel != null)
			{
				// Listens to string and int property updates on the player's own bus; subclasses
				// extend the int handler.
				playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<string>>(this, AtPlayerPropertyStringChanged);
				playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<int>>(this, AtPlayerPropertyIntChanged);
			}
		}

		public Player GetModel ()
		{
			return playerModel;
        }

        // client side, player might change his definition on the fly and re-link and set new photoPath
        protected virtual void AtPlayerPropertyStringChanged(PrivateChannel.PropertyUpdate<string> e)
        {
            // A null or empty avatar value falls back to the default sprite; any other value
            // becomes the new photo URL.
            if (e.name == "avatar")
            {
                if (e.newValue == null || e.newValue.Length == 0)
                {
                    SetDefaultAvatar();
                }
                else
                {
                    photoPath = e.newValue;
                    StartDownloadingPhoto();
                }
            }
        }

        /// <summary>
        /// Empty hook for subclasses, such as the country handling in AvatarView.
        /// </summary>
        protected virtual void AtPlayerPropertyIntChanged(PrivateChannel.PropertyUpdate<int> e)
		{
				
		}

		protected void StartDownloadingPhoto()
		{
			// The model is captured when the request is sent; if the view is reattached or reset
			// before the response arrives, the callback returns without touching it. When
			// useCustomFBPictureSize is set, size parameters for AvatarWidth by AvatarHeight are
			// appended to the URL.
			if (photoPath == null || photoPath.Length == 0)
			{
				return;
			}
            string path = photoPath;
            Player requestModel = playerModel;
            if (useCustomFBPictureSize)
            {
                path += FacebookManager.GetFBAvatarUrlSizeParams(AvatarWidth, AvatarHeight);
            }
			new BestHTTP.HTTPRequest(new System.Uri(path), (request, response) =>
			{
				if (playerModel != requestModel)
				{
					return;
				}
				if(response != null && response.IsSuccess) {
					// LoadImage replaces the 0 by 0 texture with the decoded image's size.
					Texture2D tex = new Texture2D(0, 0);
					tex.LoadImage(response.Data);
					OnPhotoFinishDownload (tex);
				} else {
					OnDownloadFailed (response == null ? null : response.Message);
				}
			}).Send ();
		}

		void OnPhotoFinishDownload (Texture2D tex)
		{
			// A null texture, an 8 by 8 texture or a pending failure flag each lead to the default
			// sprite instead of the photo.
			if (!couldNotLoadImage && tex != null && !IsDefaultUnityTexture(tex))
			{
				SetRealAvatar (tex);
			}
			else
			{
				SetDefaultAvatar ();
			}

			couldNotLoadImage = false;
		}

        void OnDownloadFailed (string errorString)
		{
            couldNotLoadImage = true;
		}

		protected void SetDefaultAvatar ()
		{
			if (this == null || playerModel == null)
			{
				return;
			}
            try
            {
                if (avatarAsRaw == null || avatarAsImage == null)
                {
                    // Auto Init failed to early call, should not happen;
                    Init();
                }
                if (avatarAsRaw == null || avatarAsImage == null)
                {
                    // when it happens, at least avoid a null.
                    return;
                }

                avatarAsRaw.gameObject.SetActive(false);
                avatarAsImage.gameObject.SetActive(true);

                // An index outside the array is replaced by a random one stored on the player, so
                // the player keeps the same default; with 5 sprites, -1 becomes a value from 0 to
                // 4. A null or empty array ends in an exception that the catch logs.
                if (playerModel.defaultPictureAvatarIndex < 0 || playerModel.defaultPictureAvatarIndex >= defaultAvatars.Length)
                {
                    playerModel.defaultPictureAvatarIndex = UnityEngine.Random.Range(0, defaultAvatars.Length);
                }

                avatarAsImage.sprite = defaultAvatars[playerModel.defaultPictureAvatarIndex];
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

		protected virtual void SetRealAvatar (Texture tex)
		{
			if (this == null || playerModel == null)
			{
				return;
			}
			if (tex == null)
			{
				Debug.LogError ("SetRealAvatar with a null texture :|");
				return;
			}

			if (avatarAsRaw == null || avatarAsImage == null)
			{
				// Auto Init failed to early call, should not happen;
				Init();
			}
			if (avatarAsRaw == null || avatarAsImage == null)
			{
				// when it happens, at least avoid a null.
				return;
			}

			try
			{
				avatarAsRaw.gameObject.SetActive(true);
				avatarAsImage.gameObject.SetActive(false);

				avatarAsRaw.texture = tex;

			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		protected virtual void SetActualAvatarVisible (bool newValue)
		{
			// Only the PhotoMask object is toggled, and nothing changes without a player.
			if (playerModel == null)
			{
				return;
			}
			avatarGO.SetActive (newValue);
		}

		virtual protected void Reset()
		{
			// Coroutines are stopped and the player dropped before both image children are
			// cleared, so pending waits and download callbacks no longer affect this object.
			DetachListeners();
            base.StopAllCoroutines();
            playerModel = null;
            couldNotLoadImage = false;

			if (avatarAsRaw != null)
			{
				avatarAsRaw.texture = null;
				avatarAsRaw.gameObject.SetActive (false);
			}

            if (avatarAsImage != null)
			{
				avatarAsImage.sprite = null;
				avatarAsImage.gameObject.SetActive (false);
			}

		}

        private void SetRealOpponentAvatar()
        {
            try
            {
                // Loads a bundled sprite from Images/opponents_avatar/ followed by the Facebook
                // id, at AvatarWidth by AvatarHeight. A null result, an 8 by 8 result or an
                // exception falls back to the default sprite.
                var opponentSprite = ImageUtil.LoadSpriteFromBytes(GetAvatarByFbID(playerModel.GetFacebookId()), AvatarWidth, AvatarHeight);

                if(opponentSprite == null || IsDefaultUnityTexture(opponentSprite))
                {
                    SetDefaultAvatar();
                }
                else
                {
                    avatarAsRaw.gameObject.SetActive(false);
                    avatarAsImage.gameObject.SetActive(true);
                    avatarAsImage.sprite = opponentSprite;
                }
                
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
                SetDefaultAvatar();
            }
        }

        private string GetAvatarByFbID(string fbID)
        {
            return "Images/opponents_avatar/" + fbID;
        }

		public void ReleaseObject()
		{
			try
			{
				// If anything fails during reset or pooling, the object is destroyed instead of
				// being returned to the pool.
				Reset();
				gameObject.name = originalName + " (Recycled)";

                // no transition for you my friend =)
                var transition = GetComponent<NodeTransitionCommonElement>();
                if(transition != null)
                {
                    Destroy(transition);
                }

                PoolManager.ReleaseObject(gameObject);
			}
			catch (System.Exception ex)
			{
				Logger.Exception (ex);
				Destroy (gameObject);
			}
		}

		/*
		 * Waiting for a few frames is a better way to wait permanent for all references
		 * to any of the variables used here to be gone (e.g. from coroutines.
		 */
		public void ReleaseObjectDelayed(int delayInFrames)
		{
			// Detaching and clearing the player happen at once, so events and download callbacks
			// stop reaching the view while it waits. The object moves under the pool root now and
			// is reset later.
			DetachListeners();
			playerModel = null;
			couldNotLoadImage = false;

			transform.SetParent (Singleton<PoolManager>.Instance.root);
			StartCoroutine(ResetDelayedCoroutine (delayInFrames));
		}

		private IEnumerator ResetDelayedCoroutine (int delayInFrames)
		{	
			// Each yield waits one frame, so a delay of 3 resets three frames later; a delay of 0
			// resets before StartCoroutine returns.
			for (int i = 0; i < delayInFrames; ++i)
			{
				yield return true;
			}
            try
			{
                Reset();
                gameObject.name = originalName + " (Recycled)";

                // no transition for you my friend =)
                var transition = gameObject.GetComponent<NodeTransitionCommonElement>();
                if (transition != null)
                {
                    Destroy(transition);
                }

                // neeed to disable as cancelling coroutines has some weird side effects at least
                StopAllCoroutines();
			    PoolManager.ReleaseObject(gameObject);
			}
			catch (System.Exception ex)
			{
				Logger.Exception (ex);
				Destroy (gameObject);
			}
		}

		protected void DetachListeners ()
		{
			if (playerModel != null)
			{
				playerModel.myBus.RemoveAllListeners(this);
			}
		}

		void OnDestroy ()
		{
			DetachListeners();
		}

        public static bool IsDefaultUnityTexture(Texture tex)
        {
            // Any texture exactly 8 by 8 pixels counts as the engine's placeholder and is treated
            // like a failed load; the Sprite overload checks its texture.
            return (tex.height == tex.width && tex.height == 8);
        }
        public static bool IsDefaultUnityTexture(Sprite sprite)
        {
            return IsDefaultUnityTexture(sprite.texture);
        }
    }
}
