/*
 * Displays one leaderboard row: rank, points, name, avatar, and a background sprite that marks the
 * user's own row. AttachModel stores the row and runs Init, which looks up child Text objects by
 * name, spawns a pooled avatar under the "winner" child and subscribes for the LeaderboardBase.
 * UpdateWithRow fills the view only once both the row and the leaderboard are present. The texts
 * first show the before-animation values, and UpdateWithDataAfterAnim later switches them to the
 * after-animation values; Release or OnDestroy return the avatar to its pool.
 */
using UnityEngine;
using AlraVex;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.Base;
using Jalbelio.Leaderboard;
using Jalbelio.TelvoZo;

namespace AlraVex
{
    [DisallowMultipleComponent]
    public class LeaderboardRankRowViewModel : LanmeLia
    {
        public int orderInModalAfterAnim;

        public Sprite backgroundForOpponent;

        public Sprite backgroundForUser;

        protected LeaderboardBase ldb;

        protected LeaderboardRanksRow myRow;

        private Text rankNumber;

        public Text pointsNumber;

        private Text nameText;
                
        public BaseAvatarView avatar;

        private Transform avatarHolder;

        public Transform container;

        protected virtual void Init() {
            // Child names must match exactly, because Find returns null for a missing child and
            // the GetComponent call on it would then throw.
            rankNumber = transform.Find("RankNumber").GetComponent<Text>();
            pointsNumber = transform.Find("TournamentsNumber").GetComponent<Text>();
            nameText = transform.Find("UserName").GetComponent<Text>();
            avatarHolder = transform.Find("winner");

            GameObject avatar = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("Avatar", "Avatar"));
            avatar.transform.SetParent(avatarHolder, false);
            GameObjectHelper.ResetLocalPositionScaleRotation(avatar);

            this.avatar = avatar.GetComponent<BaseAvatarView>();

            // The leaderboard arrives through this event, and AtLeaderboardManager stores it and
            // reruns UpdateWithRow, which fills the texts if the leaderboard was not yet known
            // when AttachModel ran.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<LeaderboardBase>>(this, AtLeaderboardManager);
        }
            
        protected void AtLeaderboardManager(StickyChannel.ProviderRequestAsync<LeaderboardBase> ev) {
            this.ldb = ev.instance;

            this.UpdateWithRow();
        }


        /// <summary>
        /// Init must run before UpdateWithRow because UpdateWithRow writes to the Text fields that
        /// Init looks up.
        /// </summary>
        public void AttachModel(LeaderboardRanksRow row)
        {
            myRow = row;

            this.Init();

            this.UpdateWithRow();
        }

        public bool HasModel()
        {
            return myRow != null;
        }

        public LeaderboardRanksRow GetModel()
        {
            return myRow;
        }

        /// <summary>
        /// Sets the visibility of the row.
        /// </summary>
        /// <param name="visible">If set to <c>true</c> visible.</param>
        public void SetVisibility(bool visible) {
            gameObject.SetActive (visible);
        }

        public int GetOrderBeforeAnimation()
        {
            return myRow.orderInModalBeforeAnim;
        }

        protected virtual void UpdateWithRow() {
            // These guards let this run from either AttachModel or the leaderboard event,
            // whichever comes first, and the view stays blank until both have been supplied.
            if (ldb == null) {
                return;
            }

            if (myRow == null) {
                return;
            }

            rankNumber.text = myRow.visibleRankBeforeAnim.ToString();
            // A row that changes position keeps its old points until UpdatePointsWithDataAfterAnim
            // runs. For example, before 5 and after 3 shows visiblePointsBeforeAnim, while before
            // 3 and after 3 shows the final points at once.
            if (myRow.orderInModalBeforeAnim != myRow.orderInModalAfterAnim) {
                pointsNumber.text = myRow.visiblePointsBeforeAnim.ToString();
            } else {
                pointsNumber.text = myRow.visiblePointsAfterAnim.ToString();
            }
            nameText.text = myRow.name;


            // For the user's row the avatar and name come from UserManager's userPlayer, which
            // replaces the myRow.name set just above, while opponents get the row's dummy player.
            if (myRow.isUser) {
                GetComponent<Image>().sprite = backgroundForUser;

				EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<UserManager>>(this, delegate(StickyChannel.ProviderRequestAsync<UserManager> ev) {
                    this.avatar.AttachModel(ev.instance.userPlayer);
                    this.nameText.text = ev.instance.userPlayer.GetFirstName();
				});
            } else {
				GetComponent<Image>().sprite = backgroundForOpponent;

				avatar.AttachModel(myRow.GetDummyPlayer());
            }
        }

        /// <summary>
        /// Applies the final rank and points from myRow, which must already be set; both steps are
        /// virtual and can be overridden separately.
        /// </summary>
        public virtual void UpdateWithDataAfterAnim()
        {
            this.UpdateRankWithDataAfterAnim ();

            this.UpdatePointsWithDataAfterAnim ();
        }

        public virtual void UpdateRankWithDataAfterAnim()
        {
            rankNumber.text = myRow.visibleRankAfterAnim.ToString();
        }

        public virtual void UpdatePointsWithDataAfterAnim()
        {
            pointsNumber.text = myRow.visiblePointsAfterAnim.ToString();
        }

        void OnDestroy() {
            EventBus.Instance.RemoveAllListeners(this);

            if (avatar != null) {
                avatar.ReleaseObject();
            }
        }

        /// <summary>
        /// Nulling the avatar after releasing it keeps OnDestroy from releasing the same object a
        /// second time.
        /// </summary>
        public void Release() {
            if (avatar != null) {
                avatar.ReleaseObject();
                avatar = null;
            }
        }

        public virtual Transform GetContainer()
        {
            // Falls back to the row's own transform when no container is assigned.
            if (container != null) {
                
                return container;
            }

            return this.transform;
        }
    }
}
