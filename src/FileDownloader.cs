/*
 * Downloads a URL as text through BestHTTP inside a coroutine, with an optional wall-clock
 * timeout. Download sends the request and yields once per frame until the completion callback sets
 * done or the timeout passes. The callback fills in the data, status code, byte count and error
 * text, which callers read afterwards through the properties and the Is methods. CreateDownloader
 * returns a WWWFileDownloader for file URIs instead.
 */
using UnityEngine;
using System.Collections;
using BestHTTP;

public class FileDownloader : System.IDisposable, IFileDownloader
{
	public static bool DebugEnabled = false;
	
	private string uri;
	/// <summary>
	/// The default of double.MaxValue means the wait never times out.
	/// </summary>
	private double downloadTimeoutSecs;

	private string data;
	private int statusCode;
	private string errorMessage;

	private bool success = false;
	private bool timedOut = false;
	private int bytesDownloaded = 0;
	
	private bool done = false;

	public FileDownloader( string fileUri, double timeoutSeconds = double.MaxValue ) 
	{
		uri = fileUri;
		downloadTimeoutSecs = timeoutSeconds;
	}

	public string Data
	{
		get { return data; }
	}

	/// <summary>
	/// With no stored message this reports "Timed Out" after a timeout and "none" otherwise.
	/// </summary>
	public string ErrorMessage
	{
		get 
		{ 
			if( string.IsNullOrEmpty( errorMessage ) )
			{
				return ( timedOut ? "Timed Out" : "none" );
			}
			return errorMessage; 
		}
	}

	public int StatusCode
	{
		get { return statusCode; }
	}

	public IEnumerator Download()
	{
		var request = new BestHTTP.HTTPRequest( new System.Uri( uri ), BestHTTP.HTTPMethods.Get, OnDownloadRequestFinished );
		
		request.DisableCache = true;
		
		var timer = System.Diagnostics.Stopwatch.StartNew();
		
		debug( "start download: {0}", uri );
		request.Send();

		while( !done )
		{
			// On timeout, done stays false and timedOut makes the callback return early, so a late
			// response is ignored.
			if( timer.Elapsed.TotalSeconds > downloadTimeoutSecs )
			{
				debug( "request timed out");
				timedOut = true;
				success = false;
				yield break;
			}
			
			yield return null;
		}
		
		// The coroutine's last yielded value is the success flag.
		yield return IsSuccess();
	}
	

	private void OnDownloadRequestFinished(BestHTTP.HTTPRequest request, BestHTTP.HTTPResponse response)
	{
		if (timedOut)
			return;

		// A null response means the request produced no reply, so the message is taken from the
		// request's exception when it has one.
		if (response == null)
		{
			success = false;
			errorMessage = request.Exception != null ? request.Exception.Message : "Unknown error";
			done = true;
			return;
		}
		
		statusCode = response.StatusCode;
		debug("response recieved: {0} / {1}", statusCode, response.Message);
		bytesDownloaded = response.Data == null ? 0 : response.Data.Length;
		// Only status 200 counts as success and stores the body; any other status keeps data unset
		// and uses the response message as the error.
		if (statusCode == 200)
		{
			success = true;	
			data = response.DataAsText;
		}
		else
		{
			success = false;
			errorMessage = response.Message;
		}
		
		done = true;
	}
	
	public bool IsSuccess()
	{
		return success;
	}

	public bool IsError()
	{
		// Also true before the download has finished, because success starts false.
		return success == false || IsTimeout();
	}

	public bool IsTimeout()
	{
		return timedOut;
	}
	
	public void Dispose()
	{
		data = null;
	}

	private void debug( string msg, params object[] args )
	{
		if( DebugEnabled )
		{
			Debug.Log("FileDownloader: " + string.Format(msg, args));
		}		
	}
	
	public static IFileDownloader CreateDownloader(string url, double timeoutSeconds = double.MaxValue)
	{
		System.Uri uri = new System.Uri(url);
		if (uri.IsFile)
		{
			return new WWWFileDownloader(url);
		}
		
		return new FileDownloader(url, timeoutSeconds);
	}

	public int BytesDownloaded()
	{
		return this.bytesDownloaded;
	}
}
