/*
 * Contract for FTUE progress storage keyed by a progress string that defaults to "main". For each
 * key it stores a step, a finished flag and the version in which it finished, and it can reset
 * them. It also gives a byte version and the maximum steps per key, and it overrides its data from
 * CIL data with a fresh-install flag. FtueV2EventType lists four event kinds.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Jalbelio.Framework.FTUE
{
    public interface IFtueStorage
    {
        int GetStepFor(string progressKey = "main");
        void SetStepFor(int newValue, string progressKey = "main", bool isOverwrite = false);
        byte GetVersion();
        bool HasFinished(string progressKey = "main");
        void SetFinished(bool newValue, string progressKey = "main");
        int GetVersionInWhichFinished(string progressKey = "main");
        void Reset(string progressKey = "main");
        Dictionary<string, int> GetMaxSteps();
        void OverrideFtueDataWithCILdata(bool isFreshInstallThisSession, JSONNode ftueData);
    }

    public enum FtueV2EventType
    {
        Foundation,
        Magic,
        Undo,
        MoveKing
    }
}
