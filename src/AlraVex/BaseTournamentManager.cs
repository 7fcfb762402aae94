/*
 * Keeps the tournament state that subclasses share and stores the cooldown start time as an
 * integer in player prefs under one key. The constructor first moves that integer out of a binary
 * file in the persistent data folder and into prefs. Subclasses override the start, end and
 * game-result methods, which throw here, and the cooldown length, which is 0 here. Subclasses also
 * set the tournament model and the started flag, which the public getters return.
 */
using Jalbelio.Events;
using Jalbelio.Utils;
using Jalbelio.Framework;
using System.IO;
using Jalbelio.Notifications;
using Jalbelio.Base;
using MHLogger = global::Logger;

namespace AlraVex
{
    public class BaseTournamentManager : BelriLin
    {
        protected ITournament tournamentModel;
        protected bool tournamentStarted;
        private string cooldownTimeStartedKey = "ppKeyTournamentCooldownTimeStarted";

        /// <summary>
        /// Resolves only the full name of int. Any other type named in the stream throws
        /// SerializationException, which CheckIfOldSaveFileExists catches and logs.
        /// </summary>
        private sealed class CooldownValueBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(int).FullName)
                {
                    return typeof(int);
                }

                throw new System.Runtime.Serialization.SerializationException("Unexpected type in tournament save file: " + typeName);
            }
        }

        public BaseTournamentManager()
        {
            CheckIfOldSaveFileExists();
        }

        /// <summary>
        /// Cooldown length in seconds. The base class returns 0, so with no override the cooldown
        /// ends as soon as it starts.
        /// </summary>
        protected virtual int GetCooldown()
        {
            return 0;
        }

        public virtual IEndGameResult GetGameResult()
        {
            throw new UnityEngine.UnityException("Not implemented, each tournament must implements its won game result");
        }

        public virtual void StartNewTournament()
        {
            throw new UnityEngine.UnityException("Not implemented");
        }

        public virtual void EndTournament(bool userWon, bool quitFromTree)
        {
            throw new UnityEngine.UnityException("Not implemented");
        }

        /// <summary>
        /// When the helper file exists, it reads one int from it. It copies that int into prefs
        /// only if no cooldown start is stored yet, and then deletes the file. Read or type errors
        /// are logged and the stream is closed.
        /// </summary>
        protected void CheckIfOldSaveFileExists()
        {
            string path = "/tournamentHelper";

            if (File.Exists(StoragePath.persistentDataPath + path))
            {
                var binFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                binFormatter.Binder = new CooldownValueBinder();

                FileStream file = File.Open(StoragePath.persistentDataPath + path, FileMode.Open);
                try
                {
                    int currentTimer = (int)binFormatter.Deserialize(file);

                    // -1 is the absent marker. If a value is already stored, the file is kept, so
                    // this warning repeats on every later construction.
                    if (MHPlayerPrefs.GetPref(cooldownTimeStartedKey, -1) == -1)
                    {
                        MHPlayerPrefs.SetPref(cooldownTimeStartedKey, currentTimer);

                        if (enabledLogging)
                        {
                            MHLogger.Warn("TournamentManager : Found old tournament save file, moved to player prefs!");
                        }

                        // The stream must be closed before File.Delete, because an open handle
                        // would keep the file in use.
                        file.Close();
                        File.Delete(StoragePath.persistentDataPath + path);
                    }
                    else
                    {
                        MHLogger.Warn("TournamentManager : Found old tournament save file, tried to save to playerprefs but cooldown value already present!");
                    }
                }
                catch (System.Exception e)
                {
                    MHLogger.Exception(e);
                }

                file.Close();
            }
        }

        public void SetCooldownTimeStarted(int time)
        {
            MHPlayerPrefs.SetPref(cooldownTimeStartedKey, time);
        }

        /// <summary>
        /// Returns 0 when nothing is stored. An elapsed time measured against a current timestamp
        /// then spans decades, so the cooldown counts as long expired.
        /// </summary>
        public int GetTimeCooldownStarted()
        {
            return MHPlayerPrefs.GetPref(cooldownTimeStartedKey, 0);
        }

        public ITournament GetCurrentTournamentModel()
        {
            return tournamentModel;
        }

        public bool IsTournamentStarted()
        {
            return tournamentStarted;
        }

    }
}
