// Game-server stand-in: a small HTTP server on 127.0.0.1 (free port) that answers the game's endpoints and the CDN paths
// the boot fetches, each from its in-memory state (ServerState) and the request. Replies are plain JSON: /versions says
// "noencrypt", so the client never encrypts.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServerStandIn
{
	public class StandInServer : IDisposable
	{
		private readonly ServerState state = new ServerState();
		private readonly object stateLock = new object();
		private HttpListener listener;
		private Thread acceptThread;

		public int Port { get; private set; }

		/// <summary>"127.0.0.1:port", the value the game's server setting takes.</summary>
		public string HostAndPort
		{
			get { return "127.0.0.1:" + Port; }
		}

		public ServerState State
		{
			get { return state; }
		}

		public void Start()
		{
			for (int attempt = 0; listener == null; attempt++) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				HttpListener candidate = new HttpListener();
				candidate.Prefixes.Add("http://127.0.0.1:" + port + "/");
				try {
					candidate.Start();
					listener = candidate;
					Port = port;
				} catch (HttpListenerException) {
					// Someone took the port between the probe and the bind: try another one.
					candidate.Close();
					if (attempt > 20) {
						throw;
					}
				}
			}
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServerStandIn" };
			acceptThread.Start();
		}

		public void Dispose()
		{
			if (listener != null) {
				listener.Close();
				listener = null;
			}
		}

		private void AcceptLoop()
		{
			HttpListener own = listener;
			while (own.IsListening) {
				HttpListenerContext context;
				try {
					context = own.GetContext();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			Reply reply;
			try {
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) {
					body = reader.ReadToEnd();
				}
				lock (stateLock) {
					reply = Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString, context.Request.Headers["stoken"], body);
				}
			} catch (Exception e) {
				reply = Reply.Error(500, 0, e.Message);
			}
			try {
				byte[] bytes = Encoding.UTF8.GetBytes(reply.Text);
				context.Response.StatusCode = reply.Status;
				context.Response.ContentType = reply.ContentType;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			} catch (Exception) {
				// The client went away; nothing to answer.
			}
		}

		private Reply Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string token, string body)
		{
			// CDN paths (the same host serves them).
			if (method == "GET" && path == "/ping.txt") {
				return Reply.PlainText("pong");
			}
			if (!path.StartsWith("/game/", StringComparison.Ordinal)) {
				return Reply.Error(404, 0, "No such path: " + path);
			}
			string endpoint = path.Substring("/game".Length);
			long now = ServerState.NowMs();

			// Endpoints without a session.
			if (method == "GET" && endpoint.EndsWith("/versions", StringComparison.Ordinal)) {
				return Reply.Json(state.Versions(query["client"], now), now);
			}
			if (method == "POST" && endpoint == "/session") {
				return Reply.Json(state.StartSession(ParseObject(body), now), now);
			}

			// Everything else needs the session token.
			PlayerRecord player;
			int sessionError = state.CheckSession(token, now, out player);
			if (sessionError == ServerState.SESSION_NOT_FOUND) {
				return Reply.Error(404, sessionError, "Session not found");
			}
			if (sessionError == ServerState.SESSION_EXPIRED) {
				return Reply.Error(401, sessionError, "Session expired");
			}
			state.TouchSession(token, now);

			JsonObject answer = null;
			string failure = null;
			if (method == "POST" && endpoint == "/player/account/active-realm") {
				answer = state.SetActiveRealm(player, ParseObject(body), out failure);
			} else if (method == "GET" && endpoint == "/player/secdata") {
				answer = state.SecondaryData(player);
			} else if (method == "GET" && endpoint == "/player/stores/latest") {
				answer = state.LatestStore();
			} else if (method == "POST" && endpoint == "/player/stats") {
				answer = state.UpdateStats(player, ParseObject(body));
			} else if (method == "POST" && endpoint == "/player/achievements") {
				answer = state.UpdateAchievements(player, ParseObject(body));
			} else if (method == "GET" && endpoint == "/battlegrounds/world") {
				answer = state.BattlegroundsWorld(player, query["type"]);
			} else if (method == "POST" && endpoint == "/realm/update") {
				JsonObject posted = ParseObject(body);
				answer = state.UpdateRealm(player, state.WithGuildHall(ReadPostedRealm(posted), posted["ghu"]), now, out failure);
			} else if (method == "POST" && endpoint == "/realm/create") {
				answer = state.CreateRealm(player, ParseObject(body), now, out failure);
			} else {
				Func<EndpointCall, JsonObject> feature = state.FindEndpoint(method, endpoint);
				if (feature == null) {
					return Reply.Error(404, 0, "No such endpoint: " + method + " " + endpoint);
				}
				EndpointCall call = new EndpointCall { Player = player, Path = endpoint, Query = query, Body = ParseObject(body), Now = now };
				answer = feature(call);
				if (call.Failure != null) {
					return Reply.Error(call.FailureStatus, call.FailureCode, call.Failure);
				}
			}
			if (failure != null) {
				return Reply.Error(400, 0, failure);
			}
			return Reply.Json(answer, now);
		}

		private static JsonObject ParseObject(string body)
		{
			if (string.IsNullOrWhiteSpace(body)) {
				return new JsonObject();
			}
			return JsonNode.Parse(body) as JsonObject ?? new JsonObject();
		}

		/// <summary>
		/// /realm/update carries the realm as "realm", or as "crlm" (base64 of the gzipped JSON) when "cmp" is set.
		/// </summary>
		private static JsonObject ReadPostedRealm(JsonObject payload)
		{
			JsonNode compressed = payload["crlm"];
			if (compressed != null) {
				byte[] zipped = Convert.FromBase64String(compressed.GetValue<string>());
				using (GZipStream gzip = new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress))
				using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8)) {
					return JsonNode.Parse(reader.ReadToEnd()) as JsonObject;
				}
			}
			return payload["realm"] as JsonObject;
		}

		private class Reply
		{
			public int Status;
			public string Text;
			public string ContentType;

			public static Reply Json(JsonObject data, long now)
			{
				data["serverTime"] = now;
				return new Reply { Status = 200, Text = data.ToJsonString(), ContentType = "application/json" };
			}

			public static Reply PlainText(string text)
			{
				return new Reply { Status = 200, Text = text, ContentType = "text/plain" };
			}

			public static Reply Error(int status, int errorType, string message)
			{
				JsonObject data = new JsonObject { ["success"] = false, ["message"] = message };
				if (errorType != 0) {
					data["errorType"] = errorType;
				}
				data["serverTime"] = ServerState.NowMs();
				return new Reply { Status = status, Text = data.ToJsonString(), ContentType = "application/json" };
			}
		}
	}
}
