using UnityEngine;

namespace Jalbelio.Base{
	using Framework.Modules;
	using Frankfort.Threading;

	//Used for all model classes. It primarely log stuff.
	public class BelriLin{
		/// <summary>
		/// Unlike LanmeLia, models log by default, although still only in debug builds.
		/// </summary>
		public bool enabledLogging = true;
		private static MonoBehaviour _mono;
		/// <summary>
		/// Lazily finds the scene object named AnimationManager so that plain models, which are not
		/// MonoBehaviours, have something to host coroutines. It throws if that object is missing.
		/// </summary>
		public static MonoBehaviour mono{
			get{
			if(_mono == null){
				_mono = GameObject.Find("AnimationManager").GetComponent<ModelAnimator>();
			}
			return _mono;
			}
			// Empty setter: assignments are silently ignored.
			private set{}
		}
		private static IMHModuleManager moduleMaster;
		
		protected void Log<T>(params T[] some)
		{
			Log( GetType().Name, some);
		}

		protected void LogThreadSafe<T>(params T[] some)
		{
			Loom.DispatchToMainThread(() =>
			{
				Log(some);
			});
		}
		protected void LogErrorThreadSafe(string error)
		{
			Loom.DispatchToMainThread(() =>
			{
				Logger.Error(error);
			});
		}

		/// <summary>
		/// Hands the exception to the logger instead of throwing it directly as LanmeLia does.
		/// </summary>
		protected void LogDebugException(string exceptionMessage)
		{

			Logger.DebugException(new UnityException(exceptionMessage));

		}

		protected void Log<T>(string what, params T[] some)
		{
			var isDebug = Debug.isDebugBuild;
            
			if (!enabledLogging || !isDebug)
				return;
            
			var outputMessage = Time.time + ": " + what + " ";

			for (var i = 0; i < some.Length; i++)
			{
				outputMessage += "<" + some[i] + ">";
			}
    
			Logger.Info(outputMessage);
		}

		/// <summary>
		/// Same lazy, cached lookup as LanmeLia, but this cache is a separate static field.
		/// </summary>
		protected static T GetMHModule<T>() where T : MHModule
		{
			if (moduleMaster == null)
			{
				var getModuleManager = new MHModuleChannel.GetModuleManager();
				Jalbelio.Events.EventBus.Instance.Publish(getModuleManager);
				moduleMaster = getModuleManager.ModuleManager;
			}

			if (moduleMaster == null) throw new UnityException("Missing MHModuleManager or not initialized yet.");

			return moduleMaster.GetModuleFromBuild<T>();
		}
	}
}
