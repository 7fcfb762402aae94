/*
 * Persists achievements through the FileStorage base class by wrapping the list in an
 * AchievementsList, using one shared instance that is created lazily. Save and load catch any
 * exception and log it with Debug.LogError instead of passing it to callers.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Framework.IO;

namespace Jalbelio.Achievements
{
    public class AchievementStorage : FileStorage<AchievementsList>
    {
        public const string achievementsStorageKey = "achievementsLocalStorageKey";
        private static AchievementStorage _instance;

        public static AchievementStorage Instance
        {
            get
            {
                // The instance is created on first access, and later calls return that same
                // object.
                if (_instance == null)
                {
                    _instance = new AchievementStorage();
                }
                return _instance;
            }
        }
        
        protected override string GetKey()
        {
            return achievementsStorageKey;
        }
        
        public void SaveAchievementsOnStorage(List<Achievement> achievements)
        {
            // The base class stores an AchievementsList rather than a bare list, so the wrapper
            // holds a reference to the caller's list itself.
            AchievementsList l = new AchievementsList();
            l.list = achievements;
            try
            {
                SaveFile(l);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }
        public List<Achievement> GetAchievementsFromStorage()
        {
            // The result starts as an empty list, so a null load result or a failed load returns
            // empty; a loaded wrapper whose list is null still returns null.
            List<Achievement> achievements = new List<Achievement>();

            try
            {
                AchievementsList l = LoadFile();
                if (l != null)
                {
                    achievements = l.list;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }

            return achievements;
        }
        
        public void ClearAchievementsOnStorage()
        {
            ClearFiles();
        }
    }
}
