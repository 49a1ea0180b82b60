// Prime31 Google Cloud Messaging stand-in: there is no push service, so registration fails.
using System;

namespace Prime31
{
	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
			UnityEngine.EngineHost.Post(() => GoogleCloudMessagingManager.raiseRegistrationFailed("Push service is not available"));
		}

		// The notifications that came while the app was not running: with no push service, none ever came.
		public static void checkForNotifications()
		{
		}
	}

	public static class GoogleCloudMessagingManager
	{
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;

		internal static void raiseRegistrationFailed(string error)
		{
			if (registrationFailedEvent != null) {
				registrationFailedEvent(error);
			}
		}
	}
}
