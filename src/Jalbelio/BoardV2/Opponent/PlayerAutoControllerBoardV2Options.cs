/*
 * Plain holder of the opponent's tuning values, filled once in PlayerAutoControllerBoardV2's
 * constructor from the level helper and the opponent module.
 */
namespace Jalbelio.BoardV2.Opponent
{
    using System.Collections.Generic;

    public class PlayerAutoControllerBoardV2Options
    {
        public Dictionary<string, float> minMaxTimings;
        /// <summary>
        /// Array keys compare by reference, so values are found by scanning Keys.
        /// </summary>
        public Dictionary<int[], int> magicChances;
        public int localMagic;
        public int nrOfOperationsToUseMagic;
        public bool dynamicLevel;
        public Dictionary<int, float[]> allLevelTimings;

        public int buffValue;
        public int leadForApplyingBuff;
        public int leadForRemovingBuff;
        public int debuffValue;
        public int leadForApplyingDebuff;
        public int leadForRemovingDebuff;
    }
}
