/*
 * Classifies leaderboard kinds with static predicates and mappings. The tower kinds come in daily
 * and hall-of-fame pairs, one pair for standard play and one for events. GetHOFVariant and
 * GetTypes move between those pairs. GLOBAL_WEEKLY and TOURNAMENT_WEEKLY fall in none of the tower
 * groups.
 */
using System.Collections.Generic;
using Jalbelio.Base;

namespace Jalbelio.Leaderboard {
    public class LeaderboardTypes : BelriLin {
        public enum Types {
            GLOBAL_WEEKLY,
            TOWER_DAILY,
            TOWER_HOF,
            TOWER_EVENT_DAILY,
            TOWER_EVENT_HOF,
            TOURNAMENT_WEEKLY
        }

        public LeaderboardTypes(){}

        /// <summary>
        /// Returns true for every type, whatever is passed.
        /// </summary>
        public static bool IsResetable(Types type) {
            return true;
        }

        public static bool IsTournamentType(Types type) {
            return type == Types.TOURNAMENT_WEEKLY;
        }

        public static bool IsHOFType(Types type) {
            if(type == Types.TOWER_HOF || type == Types.TOWER_EVENT_HOF) {
                return true;
            }

            return false;
        }

        public static bool IsEventType(Types type) {
            if(type == Types.TOWER_EVENT_DAILY || type == Types.TOWER_EVENT_HOF) {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Covers the four TOWER_ kinds; GLOBAL_WEEKLY and TOURNAMENT_WEEKLY give false.
        /// </summary>
        public static bool IsTOWType(LeaderboardTypes.Types type) {
            if(type == Types.TOWER_DAILY || type == Types.TOWER_HOF || type == Types.TOWER_EVENT_DAILY || type == Types.TOWER_EVENT_HOF)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Maps a daily tower kind to its hall-of-fame counterpart, e.g. TOWER_EVENT_DAILY gives
        /// TOWER_EVENT_HOF. Any other kind, including one that is already HOF, logs an error and is
        /// returned unchanged, so callers get a value rather than an exception.
        /// </summary>
        public static Types GetHOFVariant(Types type) {
            switch(type) {
                case Types.TOWER_DAILY:
                    return Types.TOWER_HOF;
                case Types.TOWER_EVENT_DAILY:
                    return Types.TOWER_EVENT_HOF;
                default:
                    Logger.Error(type + " does not have HOF variant!");
                    return type;
            }
        }

        /// <summary>
        /// Returns a new list on each call: the two HOF kinds when hofTypes is true, otherwise the
        /// two daily tower kinds, standard before event.
        /// </summary>
        public static List<Types> GetTypes(bool hofTypes) {
            List<Types> types = new List<Types>();

            if (hofTypes)
            {
                types.Add(Types.TOWER_HOF);
                types.Add(Types.TOWER_EVENT_HOF);
            }
            else
            {
                types.Add(Types.TOWER_DAILY);
                types.Add(Types.TOWER_EVENT_DAILY);
            }

            return types;
        }
    }
}
