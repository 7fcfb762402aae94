/*
 * Records the local hour of day at which each play session starts, keeping the most recent ones in
 * a fixed-size buffer that is saved to prefs as an int array. On construction with the module
 * enabled, it reloads the saved hours. It measures the seconds since the last stored launch or
 * resume time, and adds the current hour when that gap reaches new_session_minimum_duration.
 * Resumes apply the same rule using the paused seconds. Each recorded hour is published as a
 * string in two events. If the module is missing or disabled, nothing is loaded and no listener is
 * added.
 */
using System;

using Jalbelio.Base;
using Jalbelio.Events;

namespace Jalbelio.UserLoginTimes
{
	public class UserLoginTimesManager: BelriLin
	{
        const string lastLoginTimesKey = "ppKeyLastLoginTimes"; //array of hours of day
        const string lastLoginDateFullKey = "ppKeyLastLoginDateFull"; //str "2/1/2019 8:56 AM"

		public Buffer<int> lastLoginTimes; //array of hours of day
        UserManagerMHModule module;

        public UserLoginTimesManager()
        {
            module = GetMHModule<UserManagerMHModule>();
            if (module == null) return;
            if (!module.enabled.AsBool) return;

            LoadLastLoginTimes();

            AddListeners();
        }

        void AddListeners()
        {
            EventBus.Instance.AddListener<ApplicationChannel.ApplicationResumed>(this, AtApplicationResume);
        }

        void LoadLastLoginTimes()
        {
            // Saved hours are re-added oldest first, so a stored array longer than the configured
            // count keeps only its newest entries.
            lastLoginTimes = new Buffer<int>(module.last_login_times_count.AsInt);
            
            //fill in with last times
            int[] logins = MHPlayerPrefs.GetPrefArray(lastLoginTimesKey, new int[] { });
            
            if (logins!=null && logins.Length>0)
            {
                for (int i=0; i<logins.Length; i++) lastLoginTimes.Add(logins[i]);
            }

            //Calculate and save new playing session time
            if (MHPlayerPrefs.HasKey(lastLoginDateFullKey))
            {
                try
                {
                    // The stamp is written and parsed with DateTime's current-culture format. A
                    // parse failure is logged and no hour is recorded for this launch.
                    DateTime lastLoginDateFull = DateTime.Parse(MHPlayerPrefs.GetPref(lastLoginDateFullKey, string.Empty));

                    // Time since the previous launch or resume stamp. Example: a stamp from two
                    // hours ago gives 7200 seconds.
                    int sessionTimeSeconds = (int)DateTime.Now.Subtract(lastLoginDateFull).TotalSeconds;
                    SaveLoginTime(sessionTimeSeconds, false);
                }
                catch (Exception e)
                {
                    this.Log("Could not parse last login date! "+e.Message);
                }
            }
            else
            {
                // First launch: one more than the minimum always passes the threshold check.
                // Example: a minimum of 300 gives 301.
                SaveLoginTime(module.new_session_minimum_duration.AsInt + 1, false);
            }

            //save full date for next time
            MHPlayerPrefs.SetPref(lastLoginDateFullKey, DateTime.Now.ToString());
        }
        
        public string LastLoginTimesString
        {
            get
            {
                int[] logins = lastLoginTimes.ToArray();
                if (logins!=null && logins.Length>0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // Each hour is followed by a comma, including the last one.
                    for (int i=0; i<logins.Length; i++) sb.Append(DateTimeUtil.PrettyPrintLocalHour(logins[i])).Append(",");
                    return sb.ToString();
                }

                return "NO saved last logins";
            }
        }

        public void LogLastLoginTimes()
        {
            this.Log(LastLoginTimesString);
        }
 
		void SaveLoginTime(int secondsInBackground, bool updatePlayerProperty = true)
        {
            UserManagerMHModule module = GetMHModule<UserManagerMHModule>();

            // Gaps shorter than the minimum are not counted as a new session. Example: with a
            // minimum of 600, a 300-second pause records nothing.
            if (secondsInBackground < module.new_session_minimum_duration.AsInt)
            {
                return;
            }
         
			int hourNow = DateTimeUtil.GetLocalHour();
            // At capacity, the Buffer drops the oldest hour before adding this one.
            lastLoginTimes.Add(hourNow);
			SaveLoginTimesToDevice();

			// Both events carry the same string and are published in this order.
			EventBus.Instance.Publish(new PlayerPropertiesChannel.LoginTimesUpdated(LastLoginTimesString));
			EventBus.Instance.Publish(new PlayerPropertiesChannel.AfterLoginTimesUpdated(LastLoginTimesString));
        }

        void SaveLoginTimesToDevice()
        {
            MHPlayerPrefs.SetPref(lastLoginTimesKey, lastLoginTimes.ToArray());
        }

        void AtApplicationResume(ApplicationChannel.ApplicationResumed e)
        {
            SaveLoginTime(e.secondsPaused);

            //save full date for next time
            MHPlayerPrefs.SetPref(lastLoginDateFullKey, DateTime.Now.ToString());
        }
	}
}
