/*
 * Contract that hands out the game objects to release, clears that list, and recycles the board.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AlraVex
{
    public interface IGameRecycler
    {
        List<GameObject> GetGOToRelease();

        void ClearGOToReleaseList();

        void RecycleBoardV2();
    }
}
