/*
 * Extends the tournament tree view for the piggy-bank slot. Before each winner animation it marks
 * the destination avatar as a piggy bank. During initialisation it can request a slot-specific
 * balance holder prefab and hand this tree to it. The remaining overrides only forward to the base
 * class.
 */
using System.Collections;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    public class TreeViewModelPiggyBank : TreeViewModel
    {
        /// <summary>
        /// When set, MyCustomInit requests the CurrencyBalance prefab, and the attached object must
        /// carry a BalanceHolder component.
        /// </summary>
        public bool hasBalanceHolder;

        protected override void GenerateAvatarCloneAndAnimate(AvatarView avatarToAnimate, AvatarView avatarEnd,float duration, BoardChannel.AtFinish callback, int round)
        {
            // The end avatar is only tagged when it has an AvatarViewPiggyBank component, and it
            // gets a round one less than the tree round, so round 1 becomes 0. Tagging happens
            // before the base call starts the clone animation.
            var avatarEndObject = avatarEnd.gameObject.GetComponent<AvatarViewPiggyBank>();
            if (avatarEndObject != null)
                avatarEndObject.SetPiggyBank(true, avatarToAnimate.GetModel(), round - 1);

            base.GenerateAvatarCloneAndAnimate(avatarToAnimate, avatarEnd, duration, callback, round);
        }

        protected override IEnumerator MyCustomInit()
        {
            // Load a special balance holder for this particular slot
            if (hasBalanceHolder)
                EventBus.Instance.Publish(
                    new SlotChannel.AttachPrefab("CurrencyBalance", "BalanceHolderPrefab", "slot_balance",
                        (go) =>
                        {
                            var holder = go.GetComponent<BalanceHolder>();
                            if (holder != null)
                            {
                                holder.AddComponentsInHolders(gameObject, null, false, this);
                            }
                            else
                            {
                                // A prefab without a BalanceHolder fails loudly inside the attach
                                // callback instead of being skipped.
                                throw new UnityException("BalanceHolder prefab missing the BalanceHolder.cs!");
                            }

                        }, gameObject, false));

            // You need to do this, just in case you start the tree with some custom components
            return base.MyCustomInit();
        }


        protected override IEnumerator StartTheDo()
        {
            // You need to call this, so that start animation is called
            return base.StartTheDo();
        }

        protected override IEnumerator WaitMatchAndAnimateWinner(AvatarView avatarToAnimate, AvatarView avatarEnd,
            BoardChannel.AtFinish callback,
            bool isLocalPlayerMatch, int round = 0)
        {
            return base.WaitMatchAndAnimateWinner(avatarToAnimate, avatarEnd, callback, isLocalPlayerMatch,
                round);
        }

        protected override void AnimateWinnersBetweenRounds(int newRound)
        {
            base.AnimateWinnersBetweenRounds(newRound);
        }

        protected override IEnumerator WaitAndClose()
        {
            return base.WaitAndClose();
        }
    }
}
