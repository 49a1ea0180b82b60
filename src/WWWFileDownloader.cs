/*
 * Downloads a file as text with Unity's WWW inside a coroutine and records the outcome for later
 * reading. Download must run to completion before Data, StatusCode, IsSuccess or ErrorMessage mean
 * anything. Until then success is false and StatusCode is 0.
 */
using System;
using System.Collections;
using UnityEngine;

public class WWWFileDownloader : IDisposable, IFileDownloader
{
    public static bool DebugEnabled = false;

    private string uri;

    private string data = null;

    private int statusCode = 0;

    private string errorMessage;

    private bool success;

    private bool timedOut;

    public WWWFileDownloader(string fileUri)
    {
        this.uri = fileUri;
    }

    public string Data
    {
        get { return this.data; }
    }

    public string ErrorMessage
    {
        // With no message recorded, this reports Timed Out if timedOut is set and none otherwise.
        get { return string.IsNullOrEmpty(errorMessage) ? (timedOut ? "Timed Out" : "none") : errorMessage; }
    }

    public int StatusCode
    {
        get { return statusCode; }
    }

    public IEnumerator Download()
    {
        using (WWW wwwDownloader = new WWW(this.uri))
        {
            yield return wwwDownloader;
            // Starts true and is cleared by any of the three checks below, each of which sets
            // status 500. The message from the last failing check wins.
            success = true;

            //handle possible WWW error
            if (!wwwDownloader.isDone)
            {
                statusCode = 500;
                errorMessage = "Downloader failed to finish";
                success = false;
            }
            if (!string.IsNullOrEmpty(wwwDownloader.error)) {
                statusCode = 500;
                errorMessage = wwwDownloader.error;
                success = false;
            }
            // Example: an empty file with no error still counts as a failure here.
            if (wwwDownloader.bytesDownloaded == 0) {
                statusCode = 500;
                errorMessage = "No bytes downloaded";
                success = false;
            }

            if (success)
            {
                statusCode = 200;
                data = wwwDownloader.text;
            }
            // Yields the outcome as a final coroutine value before the WWW object is disposed.
            yield return success;
        }
    }

    public bool IsSuccess()
    {
        return success;
    }

    public bool IsError()
    {
        return !success || IsTimeout();
    }

    public bool IsTimeout()
    {
        return timedOut;
    }

    private void debug(string msg, params object[] args)
    {
        if (DebugEnabled)
        {
            Debug.Log("WWWFileDownloader: " + string.Format(msg, args));
        }
    }

    public void Dispose()
    {
		// Only drops the downloaded text. The status and flags keep their values.
		this.data = null;
    }
}
