/*
 * A board shop button that opens the magic shop screen. Clicks go through a ThrottleCallback with
 * a one-second throttle time, not straight to the navigation event.
 */
using Jalbelio.BoardV2;
using Jalbelio.Events;
using Jalbelio.Navigation;
using AlraVex;
using UnityEngine;

namespace Jalbelio.BoardV2
{
    public class ShopButtonBoardV2 : SolitaireBoardGOComponent
    {
        private ThrottleCallback throttleClick;

        // Use this for initialization
        void Start()
        {
            // The throttle is built in Start, so OnClick relies on Start having run first.
            throttleClick = new ThrottleCallback(() =>
            {
                EventBus.Instance.Publish(new NavigationChannel.Open(new DrabeLia.MagicShopMetaScreen()));
            });
            throttleClick.throttleTime = 1f;
        }

        public override void Init(SolitaireBoardModel boardModel)
        {
            this.myBoard = boardModel;
        }

        public void OnClick()
        {
            throttleClick.Trigger();
        }
    }
}
