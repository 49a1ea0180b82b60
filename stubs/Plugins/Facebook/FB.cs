// Facebook SDK stand-in: the SDK starts, but nobody is logged in; login, Graph API calls and dialogs answer with an error.
using System.Collections.Generic;
using UnityEngine;

public delegate void InitDelegate();
public delegate void FacebookDelegate(FBResult result);

public static class FB
{
	private const string NotAvailable = "Facebook is not available";

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static void Init(InitDelegate onInitComplete)
	{
		EngineHost.Post(() => onInitComplete());
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		AnswerWithError(callback);
	}

	public static void Logout()
	{
	}

	/// <summary>
	/// Does nothing in this stub, while the real SDK's ActivateApp logs an app activation event to
	/// Facebook.
	/// </summary>
	public static void ActivateApp()
	{
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
	{
		AnswerWithError(callback);
	}

	public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, FacebookDelegate callback)
	{
		AnswerWithError(callback);
	}

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture, string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties, FacebookDelegate callback)
	{
		AnswerWithError(callback);
	}

	private static void AnswerWithError(FacebookDelegate callback)
	{
		if (callback != null) {
			EngineHost.Post(() => callback(new FBResult(string.Empty, NotAvailable)));
		}
	}

	// App events are not sent anywhere.
	public static class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
		}

		public static void LogPurchase(float logPurchase, string currency = "USD", Dictionary<string, object> parameters = null)
		{
		}
	}
}

public class FBResult
{
	public FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}

	public string Text { get; private set; }
	public string Error { get; private set; }
}

public static class FBAppEventName
{
	public const string ActivatedApp = "fb_mobile_activate_app";
}

namespace Facebook
{
	public enum HttpMethod
	{
		GET
	}
}
