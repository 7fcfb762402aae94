/*
 * Declares Facebook channel events as nested GameEvent subclasses, each filled in entirely through
 * its constructor. Login and LoginUserData expose the user through a private setter, so it cannot
 * be reassigned after construction. The other events keep their value in public fields.
 */
using UnityEngine;

namespace Jalbelio.Events{
	public class FacebookChannel : GameEvent{

		public string channelName = "FacebookChannel";

		public class Login : FacebookChannel {
			public FacebookUserData user { get; private set; }
			public Login(FacebookUserData user) {
				this.user = user;
			}
		}

		public class Logout : FacebookChannel {
			public string oldBusinessToken;
			public Logout(string oldBusinessToken)
			{
				this.oldBusinessToken = oldBusinessToken;
			}
		}
		
		public class SessionStart : FacebookChannel{			
			public bool connected;
			public SessionStart(bool connected){
				this.connected = connected;
			}
		}
		
		public class LoginUserData : FacebookChannel {
			public FacebookUserData user { get; private set; }
			public LoginUserData(FacebookUserData user) {
				this.user = user;
			}
		}
		
		public class LoginFailed : FacebookChannel {
			public LoginFailed() {
			}
		}
		
		public class FacebookButtonPressed : FacebookChannel {
			public bool isLogout;
			/// <summary>
			/// Constructing with no argument leaves isLogout false.
			/// </summary>
			public FacebookButtonPressed(bool isLogout = false)
			{
                this.isLogout = isLogout;
            }
		}
		
		public class SessionExpiredAction : FacebookChannel
        {
			public bool userLoggedIn;
			public SessionExpiredAction(bool userLoggedIn)
			{
				this.userLoggedIn = userLoggedIn;
			}
		}
	}
}
