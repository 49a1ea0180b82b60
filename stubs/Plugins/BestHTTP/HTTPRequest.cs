// BestHTTP stand-in: HTTPRequest sends one request over the framework's HttpClient and calls its finished callback exactly once, on the engine's frame-loop thread (response null when the connection fails).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
	public class HTTPRequest
	{
		// BestHTTP's default request timeout.
		private static readonly HttpClient client = new HttpClient(UnityEngine.EngineHost.HttpHandler()) { Timeout = TimeSpan.FromSeconds(60) };

		private readonly OnRequestFinishedDelegate callback;
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			this.callback = callback;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public byte[] RawData { get; set; }
		public Exception Exception { get; private set; }

		// HttpClient keeps no cache and retries nothing; the flags are only kept.
		public bool DisableCache { get; set; }
		public bool DisableRetry { get; set; }

		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void Send()
		{
			Task.Run(SendAsync);
		}

		private async Task SendAsync()
		{
			HTTPResponse response = null;
			try {
				using (var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri)) {
					if (RawData != null) {
						message.Content = new ByteArrayContent(RawData);
					}
					foreach (var header in headers) {
						message.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
					using (var reply = await client.SendAsync(message)) {
						response = new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase, await reply.Content.ReadAsByteArrayAsync());
					}
				}
			}
			catch (Exception e) {
				Exception = e;
			}
			UnityEngine.EngineHost.Post(() => callback(this, response));
		}
	}
}
