/*
 * Shows the player's current score multiplier in a UI text and replays the "UpdateMultiplier"
 * child animations whenever the shown text changes. Storage arrives through a provider event.
 * Refreshes also run on game start, on forced multiplier updates and on every enable, and each
 * does nothing until both storage and module are set.
 */
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Tower;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex {
    public class TowerMultiplierView : LanmeLia {
        #region Variables and Properties

        public bool hasMultiplierIcon = false;
		public Text roundNumberText = null;

		private PlayerStorageTowerBase storage;
		private TowerScoreMHModule module;
		#endregion


		#region Mono methods
		private void Start()
		{
			module = GetMHModule<TowerScoreMHModule>();

			// Storage is only set through this event, so the text stays untouched until it fires.
			EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<PlayerStorageTowerBase>>(this, ev =>
			{
				storage = ev.instance;
				UpdateMultiplierNumber();
			});

			EventBus.Instance.AddListener<GameChannel.StartGame>(this, ev => {
				this.UpdateMultiplierNumber();
            });

            EventBus.Instance.AddListener<TowerChannel.MultiplierUpdated>(this, ev => {
				if (ev.forceUpdateAnimation) {
					this.UpdateMultiplierNumber();
				}
            });
		}

		private void OnEnable()
		{
			// ensure update
			UpdateMultiplierNumber();
		}

		private void OnDestroy()
		{
			EventBus.Instance.RemoveAllListeners(this);
		}

		#endregion

		#region Public methods

		public void UpdateMultiplierNumber() {
            if (storage != null && module != null) {
				var multiplier = storage.ScoreMultiplier;
				// With the icon the text is the bare number, for example 3 gives "3"; without it
				// the same multiplier gives "x3".
				var newText = hasMultiplierIcon ? multiplier.ToString() : "x"+multiplier.ToString();
				
				var prevText = roundNumberText.text;
                roundNumberText.text = newText;

                if (roundNumberText.text != prevText) {
                    AnimationHelper.StartAllAnimationsInChildren(gameObject, "UpdateMultiplier");
                }
            }
        }
		#endregion
	}
}
