using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine.UI;

namespace Jalbelio.Tower.Basement
{
    /// <summary>
    /// The scraps balance of the basement screens. Before the score payout it holds the old value
    /// until the payout animation plays, then counts up to the new balance; otherwise it follows
    /// every scraps change at once.
    /// </summary>
    public class ScrapsBalance : LanmeLia
    {
        public Text balanceText;
        public float payoutAnimationDuration = 1.5f;

        private bool waitingForPayout;
        private int shownValue;

        public void Init(bool beforePayout)
        {
            waitingForPayout = beforePayout;
            Show(BasementPlayerStorage.Instance != null ? BasementPlayerStorage.Instance.scraps : 0);

            EventBus.Instance.RemoveAllListeners(this);
            EventBus.Instance.AddListener<BasementChannel.ScrapsValueUpdated>(this, e =>
            {
                if (!waitingForPayout)
                {
                    Show(e.newValue);
                }
            });
            EventBus.Instance.AddListener<BasementChannel.PrepareForScrapsPayoutAnimation>(this, e => waitingForPayout = true);
            EventBus.Instance.AddListener<BasementChannel.PlayScrapsPayoutAnimation>(this, e =>
            {
                waitingForPayout = false;
                DOTween.To(() => shownValue, Show, BasementPlayerStorage.Instance.scraps, payoutAnimationDuration);
            });
        }

        private void Show(int value)
        {
            shownValue = value;
            if (balanceText != null)
            {
                balanceText.text = value.ToString();
            }
        }

        private void OnDestroy()
        {
            EventBus.Instance.RemoveAllListeners(this);
        }
    }
}
