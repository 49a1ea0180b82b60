/*
 * Loads a file's bytes from the app's persistent data folder when a copy exists there, and
 * otherwise downloads it over HTTPS from the configured CDN host and saves it under the same
 * relative path. GetFile starts the work. A local hit finishes at once, while a download finishes
 * later in OnDownloadFinished, which fills Data or Error. Callers poll IsDone until
 * remainingAttempts drops to zero or below.
 */
using System;
using System.IO;
using BestHTTP;
using UnityEngine;

public class CachedFile
{
    public readonly string path;

    /// <summary>
    /// Starts at 1, so one download is tried. A caller that raises it first gets that many tries,
    /// because each failed response decrements it and calls GetFile again while it stays above
    /// zero.
    /// </summary>
    public int remainingAttempts;

    public CachedFile(string path)
    {
        this.path = path;
        this.remainingAttempts = 1;
    }

    public byte[] Data { get; private set; }

    public string Error { get; private set; }

    public bool IsDone
    {
        get
        {
            return this.remainingAttempts <= 0;
        }
    }

    private string LocalPath
    {
        get 
        {
            return string.Format("{0}/{1}", Application.persistentDataPath, this.path);
        }
    }

    private string NetworkPath
    {
        get 
        {
            return string.Format("https://{0}/client/{1}", GameConfig.CDNHost, this.path);
        }
    }

    public void GetFile()
    {
        string localPath = this.LocalPath;
        if (File.Exists(localPath))
        {
            using (FileStream fileStream = new FileStream(localPath, FileMode.Open, FileAccess.Read))
            {
                this.Data = new byte[fileStream.Length];
                fileStream.Read(this.Data, 0, (int)fileStream.Length);
                this.remainingAttempts = 0;
            }
            return;
        }

        string networkPath = this.NetworkPath;
        HTTPRequest request = new HTTPRequest(new Uri(networkPath), OnDownloadFinished);
        request.Send();
    }

    private void OnDownloadFinished(HTTPRequest request, HTTPResponse response)
    {
        if (response == null)
        {
            this.Error = string.Format("{0}: Failed to receive response from server", ServerTime.ServerNow.ToString());
        }
        else if (response.StatusCode >= 400)
        {
            this.Error = string.Format("Failed download file: {0}, {1}", response.StatusCode, response.Message);
        }
        else
        {
            try
            {
                string localPath = this.LocalPath;

                if (Directory.Exists(Path.GetDirectoryName(localPath)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                }

                this.Data = response.Data;
                // CreateNew throws when the file already exists. That lands in the catch below and
                // sets Error, while Data already holds the downloaded bytes.
                using (FileStream fileStream = new FileStream(localPath, FileMode.CreateNew, FileAccess.Write))
                {
                    fileStream.Write(this.Data, 0, this.Data.Length);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                this.Error = e.ToString();
            }
            finally
            {
                // Reaching the write step ends all tries whether or not the write worked, so the
                // decrement below leaves -1 and no retry follows.
                this.remainingAttempts = 0;
            }
        }

        this.remainingAttempts--;
        if (this.remainingAttempts > 0)
        {
            this.GetFile();
        }
    }
}
