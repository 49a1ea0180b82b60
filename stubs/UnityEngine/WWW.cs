// UnityEngine stand-in: WWW, a real HTTP(S) GET over the device's connections (or a file:// read) whose result is handed over on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(EngineHost.HttpHandler());

		readonly string urlValue;
		bool done;
		string errorValue;
		byte[] data = new byte[0];
		Texture2D textureValue;
		AssetBundle bundleValue;
		Dictionary<string, string> headers = new Dictionary<string, string>();

		public WWW(string url)
		{
			urlValue = url;
			Task.Run(() => Fetch(url));
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// version (and crc below) is ignored here and nothing is cached, so each call
			// downloads again, while Unity keeps the download in its cache by url and version.
			return new WWW(url);
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url);
		}

		async Task Fetch(string url)
		{
			byte[] body = null;
			string error = null;
			Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
			try {
				Uri uri = new Uri(url);
				if (uri.IsFile) {
					body = File.ReadAllBytes(uri.LocalPath);
				} else {
					using (HttpResponseMessage response = await client.GetAsync(uri)) {
						body = await response.Content.ReadAsByteArrayAsync();
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) {
							responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						}
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) {
							responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
						}
						if (!response.IsSuccessStatusCode) {
							error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
			} catch (Exception e) {
				error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			EngineHost.Post(() => {
				data = body ?? new byte[0];
				errorValue = error;
				headers = responseHeaders;
				done = true;
			});
		}

		public string url
		{
			get { return urlValue; }
		}

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			// Only 0 or 1 is reported here, while Unity reports the fraction downloaded so far.
			get { return done ? 1f : 0f; }
		}

		public string error
		{
			get { return errorValue; }
		}

		public int bytesDownloaded
		{
			get { return done ? data.Length : 0; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return headers; }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public string text
		{
			get
			{
				if (!done) {
					return "";
				}
				int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, start, data.Length - start);
			}
		}

		public Texture2D texture
		{
			get
			{
				if (textureValue == null) {
					textureValue = new Texture2D(2, 2);
					if (done) {
						textureValue.LoadImage(data);
					}
				}
				return textureValue;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (bundleValue == null && done && errorValue == null) {
					bundleValue = AssetBundle.FromBytes(data, Path.GetFileNameWithoutExtension(new Uri(urlValue).AbsolutePath));
				}
				return bundleValue;
			}
		}

		/// <summary>
		/// This does nothing here, while in Unity Dispose aborts a request that is still running
		/// and frees its data.
		/// </summary>
		public void Dispose()
		{
		}

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s);
		}

		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
