/*
 * Event data carrying whether a closed rewarded ad granted its reward.
 */
using System;

namespace Jalbelio.AdsFree
{
    public class RewardedAdResultEventArgs : EventArgs
    {
        public bool result;

        public RewardedAdResultEventArgs(bool result)
        {
            this.result = result;
        }
    }
}
