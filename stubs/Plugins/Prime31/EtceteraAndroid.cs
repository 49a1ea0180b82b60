// Prime31 Etcetera (Android) stand-in: alerts are not drawn: each is kept in a list (its title and message) and answers with its first button; local notifications are kept in a list that cancel removes from; no SMS composer and no store review.
using System;
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// Records alerts and scheduled notifications in static lists instead of showing them; the
	/// answer to an alert is handed to EngineHost.Post rather than being raised inside showAlert.
	/// </summary>
	public static class EtceteraAndroid
	{
		public class ScheduledNotification
		{
			public int id;
			public long secondsFromNow;
			public string title;
			public string subtitle;
		}

		public class Alert
		{
			public string title;
			public string message;
		}

		public static readonly List<Alert> alerts = new List<Alert>();
		public static readonly List<ScheduledNotification> notifications = new List<ScheduledNotification>();
		private static int lastNotificationId;

		public static void setAlertDialogTheme(int theme)
		{
		}

		public static void showAlert(string title, string message, string positiveButton)
		{
			alerts.Add(new Alert { title = title, message = message });
			UnityEngine.EngineHost.Post(() => EtceteraAndroidManager.raiseAlertButtonClicked(positiveButton));
		}

		/// <summary>
		/// The negative button is ignored, so the answer is always the positive one, unlike the
		/// real plugin, which reports the button the user taps.
		/// </summary>
		public static void showAlert(string title, string message, string positiveButton, string negativeButton)
		{
			showAlert(title, message, positiveButton);
		}

		public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isPlayStoreReview)
		{
		}

		public static bool isSMSComposerAvailable()
		{
			return false;
		}

		public static void showSMSComposer(string body)
		{
		}

		public static int scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, string smallIcon, string largeIcon, int requestCode)
		{
			var notification = new ScheduledNotification { id = ++lastNotificationId, secondsFromNow = secondsFromNow, title = title, subtitle = subtitle };
			notifications.Add(notification);
			return notification.id;
		}

		public static void cancelNotification(int notificationId)
		{
			notifications.RemoveAll(n => n.id == notificationId);
		}

		public static void cancelAllNotifications()
		{
			notifications.Clear();
		}
	}

	public static class EtceteraAndroidManager
	{
		public static event Action<string> alertButtonClickedEvent;
		public static event Action alertCancelledEvent;

		internal static void raiseAlertButtonClicked(string positiveButton)
		{
			if (alertButtonClickedEvent != null) {
				alertButtonClickedEvent(positiveButton);
			}
		}
	}
}
