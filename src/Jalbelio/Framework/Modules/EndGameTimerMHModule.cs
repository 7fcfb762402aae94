/*
 * Declares the end-game timer settings read by EndGameTimerManager, with defaults of 180 seconds
 * in total and a 20-second first leg before the soon event.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;
using Facebook.Unity;

namespace Jalbelio.Framework.Modules
{
    public class EndGameTimerMHModule : MHModule 
    {
        public MHModuleProperty end_game_timer_duration = new MHModuleProperty("end_game_timer_duration", 180);
        public MHModuleProperty end_game_soon = new MHModuleProperty("end_game_soon", true);
        public MHModuleProperty end_game_soon_duration = new MHModuleProperty("end_game_soon_duration", 20);
        /// <summary>
        /// When enabled, the first leg length is drawn between min and max, with max excluded.
        /// </summary>
        public MHModuleProperty end_game_soon_random_duration = new MHModuleProperty("end_game_soon_random_duration", false);
        public MHModuleProperty end_game_soon_random_duration_min = new MHModuleProperty("end_game_soon_random_duration_min", 5);
        public MHModuleProperty end_game_soon_random_duration_max = new MHModuleProperty("end_game_soon_random_duration_max", 15);
    }
}
