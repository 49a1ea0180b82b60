// UnityEngine stand-in: PlayerPrefs, key/value settings kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static readonly object sync = new object();

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null) {
					values = new Dictionary<string, object>();
					Read();
				}
				return values;
			}
		}

		static void Read()
		{
			string path = FilePath;
			if (!File.Exists(path)) {
				return;
			}
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
				string[] parts = line.Split('\t');
				if (parts.Length != 3) {
					continue;
				}
				string key = Unescape(parts[1]);
				string raw = Unescape(parts[2]);
				if (parts[0] == "i") {
					values[key] = int.Parse(raw, CultureInfo.InvariantCulture);
				} else if (parts[0] == "f") {
					values[key] = float.Parse(raw, CultureInfo.InvariantCulture);
				} else {
					values[key] = raw;
				}
			}
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) {
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				} else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		public static void Save()
		{
			lock (sync) {
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, object> pair in Values) {
					string kind = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
					string text = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
					sb.Append(kind).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
				}
				File.WriteAllText(FilePath, sb.ToString(), Encoding.UTF8);
			}
		}

		static void Set(string key, object value)
		{
			lock (sync) {
				Values[key] = value;
			}
			// Every change is written to disk at once in this stub; Unity keeps changes in memory
			// until Save is called or the application quits.
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value ?? "");
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			lock (sync) {
				return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
			}
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			lock (sync) {
				return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			lock (sync) {
				return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (sync) {
				return Values.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (sync) {
				Values.Remove(key);
			}
			// Also saved straight away here, unlike Unity, which waits for Save or quit.
			Save();
		}

		public static void DeleteAll()
		{
			lock (sync) {
				Values.Clear();
			}
			Save();
		}
	}
}
