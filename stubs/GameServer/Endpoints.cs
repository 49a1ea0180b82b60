// Game-server stand-in: endpoints that each feature adds in a file of its own (ServerState.<Feature>.cs), as methods
// of ServerState marked [Endpoint(method, path)]; a path ending in "*" matches every path with that prefix.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Text.Json.Nodes;

namespace GameServerStandIn
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class EndpointAttribute : Attribute
	{
		public readonly string Method;
		public readonly string Path;

		public EndpointAttribute(string method, string path)
		{
			Method = method;
			Path = path;
		}
	}

	/// <summary>One request to a feature endpoint: who asks, what they sent, and the failure to answer with.</summary>
	public class EndpointCall
	{
		public PlayerRecord Player;
		public string Path;
		public NameValueCollection Query;
		public JsonObject Body;
		public long Now;
		/// <summary>Set by the endpoint to answer with an error instead of its result.</summary>
		public string Failure;
		public int FailureStatus = 400;
		public int FailureCode;
	}

	public partial class ServerState
	{
		private List<KeyValuePair<EndpointAttribute, MethodInfo>> endpoints;

		/// <summary>Finds the feature endpoint for a request, or null when no feature serves it.</summary>
		public Func<EndpointCall, JsonObject> FindEndpoint(string method, string path)
		{
			if (endpoints == null) {
				endpoints = new List<KeyValuePair<EndpointAttribute, MethodInfo>>();
				foreach (MethodInfo info in typeof(ServerState).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					foreach (EndpointAttribute attribute in info.GetCustomAttributes<EndpointAttribute>()) {
						endpoints.Add(new KeyValuePair<EndpointAttribute, MethodInfo>(attribute, info));
					}
				}
			}
			foreach (KeyValuePair<EndpointAttribute, MethodInfo> entry in endpoints) {
				EndpointAttribute attribute = entry.Key;
				bool matches = attribute.Path.EndsWith("*", StringComparison.Ordinal)
					? path.StartsWith(attribute.Path.Substring(0, attribute.Path.Length - 1), StringComparison.Ordinal)
					: path == attribute.Path;
				if (matches && attribute.Method == method) {
					MethodInfo target = entry.Value;
					return call => (JsonObject)target.Invoke(this, new object[] { call });
				}
			}
			return null;
		}
	}
}
