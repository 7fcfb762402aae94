/*
 * Shows scenery for one range of floors and reports taps on it. The owning background calls Init
 * to hand over the office and set up a throttled tap callback. It then calls Build with the
 * piece's lowest floor, which renames the object and turns on the ground or one of three sky
 * variants. CanBeRecycled lets the owner ask whether the whole range has fallen far enough below
 * the current floor. Clicks go through the throttle and publish BackgroundTapped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Jalbelio.Events;
using Jalbelio.Base;


namespace Jalbelio.Tower
{
    [DisallowMultipleComponent]
    public class TowerBackgroundPieceVM : LanmeLia, IPointerClickHandler
    {
        /// <summary>
        /// Floors covered by one piece; the owner also uses it to space the pieces' floor ranges
        /// and to count pre-scrolls.
        /// </summary>
        [HideInInspector]
        public int floorsHeight = 3;
        public int floosVisibleBelowCurrent;
        public GameObject groundObjects;
        public GameObject[] skyObjectsInOrder;

        protected int myBottomFloor;
        protected ThrottleCallback backgroundTap;
        protected TowerManagerOffice towerManagerOffice;

        void Start()
        {
            base.Start();
        }

        public void Init(TowerManagerOffice towerManagerOffice)
        {
            this.towerManagerOffice = towerManagerOffice;

            // Taps publish BackgroundTapped through ThrottleCallback with throttleTime 1, so
            // bursts of taps are limited by that throttle; before Init runs, clicks do nothing.
            backgroundTap = new ThrottleCallback(delegate () { EventBus.Instance.Publish<TowerChannel.BackgroundTapped>(new TowerChannel.BackgroundTapped()); }, "BackgroundTapped");
            backgroundTap.throttleTime = 1;

        }

        public virtual void Build(int myBottomFloor)
        {
            Log("Build background in " + gameObject.transform.parent.gameObject.name + " for floor " + myBottomFloor);

            this.myBottomFloor = myBottomFloor;
            // Example: floor 7 with height 3 gives the name BackPiece_7-9_.
            gameObject.name = "BackPiece_" + myBottomFloor + "-" + (myBottomFloor + floorsHeight - 1) + "_";

            // enable only those background things that are necessary for this given range

            // ground first
            bool isPieceGround = myBottomFloor <= floorsHeight;
            groundObjects.SetActive(isPieceGround);

            // Example: floor 4 gives cycle 1 and shows stars, floor 7 gives cycle 2 and shows
            // clouds, and floor 10 gives cycle 3 and shows the moon; floors up to floorsHeight
            // show only the ground and no sky.
            int cycleNumber = Mathf.FloorToInt(myBottomFloor / 3);

            // sky and stars
            bool isPiece1 = !isPieceGround && cycleNumber % 3 == 1;
            skyObjectsInOrder[0].SetActive(isPiece1);


            // sky and clouds
            bool isPiece2 = !isPieceGround && cycleNumber % 3 == 2;
            skyObjectsInOrder[1].SetActive(isPiece2);

            // sky and moon
            bool isPiece3 = !isPieceGround && cycleNumber % 3 == 0;
            skyObjectsInOrder[2].SetActive(isPiece3);
        }

        public bool CanBeRecycled(int currentFloor)
        {
            // Example: range 4-6 at current floor 9 with two floors visible below gives 6 < 7, so
            // the piece can be recycled; at floor 8 it cannot.
            int theOneBeforETopBG = myBottomFloor + floorsHeight - 1;
            int theOneBeforRecycleFloor = currentFloor - floosVisibleBelowCurrent;
            return (theOneBeforETopBG) < (theOneBeforRecycleFloor);

        }

        public void OnPointerClick(PointerEventData e)
        {
            if (backgroundTap != null)
                backgroundTap.Trigger();
        }
    }
}
