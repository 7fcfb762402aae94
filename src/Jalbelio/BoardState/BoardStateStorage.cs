/*
 * Saves and loads a RenriTo.MoveHistory through the inherited file-storage base, which gets a
 * fixed key via GetKey; callers share one lazily created instance, and every operation logs
 * exceptions with Unity instead of throwing them.
 */
using System;
using UnityEngine;


namespace Jalbelio.BoardState
{
    public class BoardStateStorage : Jalbelio.Framework.IO.FileStorage<RenriTo.MoveHistory>
    {
        protected const string boardStateStorageKey = "boardStateLocalStorageKey";
        static private BoardStateStorage _instance;

        public BoardStateStorage()
        {

        }

        static public BoardStateStorage Instance
        {
            // Creates the shared instance on first access and returns that same object afterward.
            get
            {
                if (_instance == null)
                {
                    _instance = new BoardStateStorage();
                }
                return _instance;
            }
        }

        protected override string GetKey()
        {
            return boardStateStorageKey;
        }

        public void SaveBoardStateOnStorage(RenriTo.MoveHistory moveDataHistory)
        {
            try
            {
                this.SaveFile(moveDataHistory);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Writes under the caller's file name through SaveFileWithoutBackup; failures are only
        /// logged, so callers cannot tell whether the copy was written.
        /// </summary>
        public void SaveBoardStateCopyOnStorage(RenriTo.MoveHistory moveDataHistory, string customFileName)
        {
            try
            {
                this.SaveFileWithoutBackup(moveDataHistory, customFileName);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public RenriTo.MoveHistory GetBoardStateFromStorage()
        {
            // A null load becomes an empty MoveHistory, but an exception leaves this null, so
            // callers can still receive null.
            RenriTo.MoveHistory returnVal = null;
            try
            {
                returnVal = this.LoadFile();
                if (returnVal == null)
                {
                    returnVal = new RenriTo.MoveHistory();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return returnVal;
        }

    }
}
