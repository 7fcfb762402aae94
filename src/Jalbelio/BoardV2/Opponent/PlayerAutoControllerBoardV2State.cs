/*
 * Board V2 auto-controller states, with the same three names and order as
 * PlayerAutoControllerStrategyState.
 */
using UnityEngine;

using AlraVex;

namespace Jalbelio.BoardV2.Opponent
{
    public enum PlayerAutoControllerBoardV2State
    {
        Stopped,
        Playing,
        Paused
    }
}
