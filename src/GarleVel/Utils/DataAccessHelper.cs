/*
 * Reads typed values out of a string-keyed object map. Each scalar type has a pair of getters. The
 * one without a default throws MissingDataElementException for an absent key, and the one with a
 * default returns that default. Both validate key and map through _checkArgs first, then convert
 * the found value with System.Convert or Enum.Parse. The list readers build on GetList, which
 * gives an empty list for an absent key, and each adds its own filtering or parsing on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace GarleVel.Utils
{

	public class DataAccessHelper
	{


		public DataAccessHelper()
		{
		}


		#region Object

		/// <summary>
		/// Performs no argument check and throws nothing of its own: an absent key, a null value or
		/// a value of another type all give null.
		/// </summary>
		public static T GetObject<T>(string key, IDictionary<string, object> map) where T : class
		{
			object value = null;
			map.TryGetValue(key, out value);

			return value as T;
		}


		/// <summary>
		/// Returns true only when the key exists and holds a non-null T, so a present key with a
		/// wrong-typed value still gives false and a null result.
		/// </summary>
		public static bool TryGetObject<T>(string key, IDictionary<string, object> map, out T result) where T : class
		{

			result = null;

			object value = null;
			if (map.TryGetValue(key, out value))
			{
				result = value as T;
				return result != null;
			}

			return false;
		}

		#endregion


		#region Int

		public static int GetInt(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				// Convert.ToInt32 accepts numeric types and numeric strings; a value such as
				// 3000000000 throws OverflowException rather than truncating.
				return Convert.ToInt32(valueObj);
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static int GetInt(string key, IDictionary<string, object> map, int defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return Convert.ToInt32(valueObj);
			}

			return defaultValue;
		}

		#endregion


		#region Long

		public static long GetLong(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return Convert.ToInt64(valueObj);
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static long GetLong(string key, IDictionary<string, object> map, long defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return Convert.ToInt64(valueObj);
			}

			return defaultValue;
		}

		#endregion


		#region Float

		public static float GetFloat(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				// Converts through decimal, so a boxed double 0.1 and the string "0.1" both become
				// 0.1f; values outside decimal range throw OverflowException.
				return (float)Convert.ToDecimal(valueObj);
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static float GetFloat(string key, IDictionary<string, object> map, float defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return (float)Convert.ToDecimal(valueObj);
			}

			return defaultValue;
		}

		#endregion


		#region Bool

		public static bool GetBool(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return Convert.ToBoolean(valueObj);
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static bool GetBool(string key, IDictionary<string, object> map, bool defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				return Convert.ToBoolean(valueObj);
			}

			return defaultValue;
		}

		#endregion


		#region String

		public static string GetString(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				// A key stored with a null value yields an empty string here, while the overload
				// with a default returns that default instead.
				if (valueObj == null)
				{
					return string.Empty;
				}
				return valueObj.ToString();
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static string GetString(string key, IDictionary<string, object> map, string defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{
				if (valueObj == null)
				{
					return defaultValue;
				}
				return valueObj.ToString();
			}

			return defaultValue;
		}

		#endregion


		#region Enum

		public static T GetEnum<T>(string key, IDictionary<string, object> map)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{

				if (valueObj == null)
				{
					return (T)Enum.Parse(typeof(T), string.Empty, true);
				}

				// Parsing ignores case, so "fire" matches a member named Fire.
				return (T)Enum.Parse(typeof(T), valueObj.ToString(), true);
			}

			throw new MissingDataElementException("Unable to find key: " + key + " - " + map.ToDebugString());
		}


		public static T GetEnum<T>(string key, IDictionary<string, object> map, T defaultValue)
		{

			_checkArgs(key, map);

			object valueObj = null;
			if (map.TryGetValue(key, out valueObj))
			{

				string valueString = valueObj == null ? null : valueObj.ToString();

				// Null or empty values count as absent and return the default without logging;
				// only a non-empty string that names no member is logged and replaced by the
				// default.
				if (string.IsNullOrEmpty(valueString))
				{
					return defaultValue;
				}

				T enumValue;
				try
				{
					if (valueObj == null)
					{
						enumValue = (T)Enum.Parse(typeof(T), string.Empty, true);
					}
					else
					{
						enumValue = (T)Enum.Parse(typeof(T), valueObj.ToString(), true);
					}
				}
				catch
				{
					Debug.LogError("Unknown enum value: " + valueObj);
					return defaultValue;
				}

				return enumValue;
			}

			return defaultValue;
		}

		#endregion


		/// <summary>
		/// Shared guard for every scalar and list getter; GetObject and TryGetObject do not call
		/// it.
		/// </summary>
		private static void _checkArgs(string key, IDictionary<string, object> map)
		{

			if (key == null)
			{
				throw new ArgumentNullException("Null key provided");
			}

			if (map == null)
			{
				throw new ArgumentNullException("Null map provided");
			}
		}


		public static IList<object> GetList(string key, IDictionary<string, object> data)
		{

			_checkArgs(key, data);

			object valueObj = null;
			if (data.TryGetValue(key, out valueObj))
			{
				// A present key whose value is not a List<object> (including null) gives null,
				// whereas an absent key gives a new empty list; the list readers below handle
				// both.
				return valueObj as List<object>;
			}

			return new List<object>();
		}


		public static IList<string> GetStringList(string key, IDictionary<string, object> data)
		{

			IList<object> list = GetList(key, data);

			IList<string> stringList = new ELNERO_List<string>(1, 5);

			if (list != null)
			{
				foreach (var o in list)
				{
					// Non-string entries are dropped silently and the kept strings are trimmed,
					// e.g. [" a ", 3] becomes ["a"].
					string s = o as string;
					if (s != null)
					{
						stringList.Add(s.Trim());
					}
				}
			}

			return stringList;
		}


		public static IList<int> GetIntList(string key, IDictionary<string, object> data)
		{

			IList<object> list = GetList(key, data);

			IList<int> intList = new ELNERO_List<int>(1, 5);

			if (list != null)
			{
				foreach (var o in list)
				{
					int value = 0;

					// Each entry is parsed from its ToString, so the string "7" and a boxed long 7
					// both add 7; "3.5" fails TryParse, is logged and is skipped.
					if (int.TryParse(o.ToString(), out value))
					{
						intList.Add(value);
					}
					else
					{
						Debug.LogError(o.ToString() + " is not an int");
					}
				}
			}

			return intList;
		}


		public static IList<T> GetEnumList<T>(string key, IDictionary<string, object> data)
		{

			IList<string> list = GetStringList(key, data);

			IList<T> enumList = new ELNERO_List<T>();

			// GetStringList always returns a list, so no null check is needed here. Unlike the
			// GetEnum overload with a default, a single unknown value throws and aborts the whole
			// list.
			for (int i = 0; i < list.Count; ++i)
			{
				T enumValue;
				try
				{
					enumValue = (T)Enum.Parse(typeof(T), list[i], true);
				}
				catch
				{
					throw new Exception("Unkown enum value: " + list[i]);
				}
				enumList.Add(enumValue);
			}

			return enumList;
		}
	}


	/// <summary>
	/// Thrown by the getters without a default when a key is absent; the message carries the key
	/// and a ToDebugString dump of the whole map.
	/// </summary>
	[Serializable]
	public class MissingDataElementException : Exception
	{

		public MissingDataElementException() { }


		public MissingDataElementException(string message) : base(message) {}


		public MissingDataElementException(string message, Exception inner) : base(message, inner) { }


		protected MissingDataElementException(
		  SerializationInfo info,
		  StreamingContext context) {}
	}
}
