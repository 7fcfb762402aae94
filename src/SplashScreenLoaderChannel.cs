/*
 * Defines splash-screen loading events; the finished event carries the measured loading time to
 * its listeners.
 */
using Jalbelio.Events;

public class SplashScreenLoaderChannel : GameEvent
{
	public class SplashScreenLoaderStarted : SplashScreenLoaderChannel
	{
	}

	public class SplashScreenLoaderFinished : SplashScreenLoaderChannel
	{
		public float loadingTime;

		public SplashScreenLoaderFinished(float loadingTime)
		{
			this.loadingTime = loadingTime;
		}
	}
}
