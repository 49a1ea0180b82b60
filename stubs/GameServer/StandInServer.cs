// Game-server stand-in: a small HTTP server on 127.0.0.1 (free port) that answers the game's endpoints and the CDN paths
// the game fetches, each from its in-memory state (ServerState, Cdn) and the request. The same port speaks https with a
// certificate made at start (the game server's and the CDN's URLs are https), which the device is told to trust for this
// host only. Replies are plain JSON: /versions says "noencrypt", so the client never encrypts the payloads itself.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServerStandIn
{
	public class StandInServer : IDisposable
	{
		// The port of this process's last server: a new one takes it again when it is free, so that the host the game
		// keeps for the whole process (BaseMap's bundle location) stays right across the runs of one process.
		private static int lastPort;

		private readonly ServerState state = new ServerState();
		private readonly object stateLock = new object();
		private Cdn cdn;
		private TcpListener listener;
		private Thread acceptThread;

		public int Port { get; private set; }

		/// <summary>"127.0.0.1:port", the value the game's server setting takes.</summary>
		public string HostAndPort
		{
			get { return "127.0.0.1:" + Port; }
		}

		/// <summary>The self-signed certificate of this run's https, for 127.0.0.1.</summary>
		public X509Certificate2 Certificate { get; private set; }

		public ServerState State
		{
			get { return state; }
		}

		public void Start()
		{
			Certificate = MakeCertificate();
			cdn = new Cdn(state);
			try {
				listener = new TcpListener(IPAddress.Loopback, lastPort);
				listener.Start();
			} catch (SocketException) {
				listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
			}
			Port = lastPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServerStandIn" };
			acceptThread.Start();
		}

		private static X509Certificate2 MakeCertificate()
		{
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256)) {
				CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddIpAddress(IPAddress.Loopback);
				request.CertificateExtensions.Add(names.Build());
				using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1))) {
					return X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
				}
			}
		}

		public void Dispose()
		{
			if (listener != null) {
				listener.Stop();
				listener = null;
			}
		}

		private void AcceptLoop()
		{
			TcpListener own = listener;
			while (true) {
				TcpClient client;
				try {
					client = own.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(client));
			}
		}

		// One request a connection: https when it opens with a TLS handshake, else plain http.
		private void Handle(TcpClient client)
		{
			using (client) {
				try {
					Stream stream = client.GetStream();
					byte[] first = new byte[1];
					if (client.Client.Receive(first, SocketFlags.Peek) == 1 && first[0] == 0x16) {
						SslStream tls = new SslStream(stream);
						tls.AuthenticateAsServer(Certificate);
						stream = tls;
					}
					Reply reply = Answer(stream);
					byte[] body = reply.Bytes ?? Encoding.UTF8.GetBytes(reply.Text);
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Status + " " + (HttpStatusCode)reply.Status + "\r\nContent-Type: " + reply.ContentType
						+ "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					stream.Write(body, 0, body.Length);
					stream.Flush();
				} catch (Exception) {
					// The client went away or spoke no http; nothing to answer.
				}
			}
		}

		// Reads the request line, the headers and a Content-Length body, and routes it.
		private Reply Answer(Stream stream)
		{
			List<string> lines = new List<string>();
			StringBuilder line = new StringBuilder();
			for (int b = stream.ReadByte(); b >= 0; b = stream.ReadByte()) {
				if (b != '\n') {
					line.Append((char)b);
					continue;
				}
				string text = line.ToString().TrimEnd('\r');
				line.Clear();
				if (text.Length == 0) {
					break;
				}
				lines.Add(text);
			}
			string[] request = lines[0].Split(' ');
			NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Count; i++) {
				int colon = lines[i].IndexOf(':');
				headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}
			byte[] body = new byte[int.Parse(headers["Content-Length"] ?? "0")];
			for (int read = 0; read < body.Length; ) {
				int n = stream.Read(body, read, body.Length - read);
				if (n <= 0) {
					throw new EndOfStreamException();
				}
				read += n;
			}
			Uri url = new Uri("http://" + HostAndPort + request[1]);
			try {
				lock (stateLock) {
					return Route(request[0], url.AbsolutePath, HttpUtility.ParseQueryString(url.Query), headers["stoken"], Encoding.UTF8.GetString(body));
				}
			} catch (Exception e) {
				return Reply.Error(500, 0, e.Message);
			}
		}

		private Reply Route(string method, string path, NameValueCollection query, string token, string body)
		{
			// CDN paths (the same host serves them).
			if (method == "GET" && path == "/ping.txt") {
				return Reply.PlainText("pong");
			}
			if (method == "GET" && path.StartsWith("/client/", StringComparison.Ordinal)) {
				byte[] file = cdn.File(path);
				return file == null ? Reply.Error(404, 0, "No such file: " + path) : new Reply { Status = 200, Bytes = file, ContentType = "application/octet-stream" };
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
				answer = state.UpdateRealm(player, state.WithGuildHall(ReadPostedRealm(posted), posted["ghu"]), posted["fulfillment"] as JsonArray, now, out failure);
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
			public byte[] Bytes;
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
