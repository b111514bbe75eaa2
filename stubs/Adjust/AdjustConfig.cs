/*
 * Stand-in for the Adjust SDK's AdjustConfig: keeps the app token, environment, log level and
 * attribution callback it is given.
 */
using System;

namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		private readonly string appToken;
		private readonly AdjustEnvironment environment;
		private AdjustLogLevel logLevel = AdjustLogLevel.Info;
		private Action<AdjustAttribution> attributionChangedDelegate;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			this.logLevel = logLevel;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
			this.attributionChangedDelegate = attributionChangedDelegate;
		}

		public override string ToString()
		{
			return "app " + appToken + " (" + environment + ", log " + logLevel + (attributionChangedDelegate != null ? ", attribution callback" : "") + ")";
		}
	}
}
