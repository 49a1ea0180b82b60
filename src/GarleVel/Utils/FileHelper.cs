/*
 * Static helpers for files on disk. One collects files under a directory tree, skipping .meta and
 * .DS_Store files. Others read JSON from a path or a stream into a string-keyed dictionary, or
 * write such a dictionary out as JSON text. Load and save failures are logged with the path or
 * stream context and then rethrown to the caller.
 */
using System.Linq;
using System.IO;
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;

namespace GarleVel.Utils
{
	public class FileHelper
	{
		public FileHelper()
		{
		}

		/// <summary>
		/// Recurses depth-first: every subdirectory is walked before the directory's own files are
		/// added. Deeper files therefore come before shallower ones in fileList. A null fileList
		/// ends the call without doing anything.
		/// </summary>
		public static void AddAllSubdirFilesToList(IList<FileInfo> fileList, DirectoryInfo dir, string filePatternMatch, bool filterOutMetaFiles = true)
		{
			if (fileList == null)
			{
				return;
			}

			DirectoryInfo[] subDirs = dir.GetDirectories();
			foreach (DirectoryInfo subDir in subDirs)
			{
				AddAllSubdirFilesToList(fileList, subDir, filePatternMatch, filterOutMetaFiles);
			}

			FileInfo[] files = dir.GetFiles(filePatternMatch); 
			foreach (FileInfo f in files)
			{
				// This filter checks the end of the full path, while IsMetaFile matches DS_Store
				// anywhere in the name and .meta only as the extension.
				if (filterOutMetaFiles && (f.FullName.EndsWith(".meta") || f.FullName.EndsWith(".DS_Store")))
				{
					continue;
				}

				fileList.Add(f);
			}
		}
		
		/// <summary>
		/// Reads the whole file and parses it with MiniJSON. If the top-level JSON value is not an
		/// object (for example an array or a number), both the parsed value and the raw text are
		/// logged and null is returned instead of an exception.
		/// </summary>
		public static Dictionary<string, object> LoadJSONData(string path)
		{
			try
			{
				using (StreamReader reader = new StreamReader(path))
				{
					string json = reader.ReadToEnd();
					object data = Json.Deserialize(json);
					
					Dictionary<string, object> castedData = data as Dictionary<string, object>;
					if (castedData == null)
					{
						Debug.Log("Failed to parse dictionary from data object: " + data);
						Debug.Log("Failed to parse dictionary from text data: " + json);
					}
					
					return castedData;
				}
			}
			catch (System.Exception ex)
			{
				Debug.Log("Failed to load file: " + path + " - " + ex.Message);
				throw ex;
			}
		}
		
		/// <summary>
		/// Same parsing as the path overload. Disposing the StreamReader also closes the stream
		/// passed in, so the caller cannot reuse it afterwards.
		/// </summary>
		public static Dictionary<string, object> LoadJSONData(Stream stream)
		{
			try
			{
				using (StreamReader reader = new StreamReader(stream))
				{
					string json = reader.ReadToEnd();
					object data = Json.Deserialize(json);
					
					Dictionary<string, object> castedData = data as Dictionary<string, object>;
					if (castedData == null)
					{
						Debug.Log("Failed to parse dictionary from data object: " + data);
						Debug.Log("Failed to parse dictionary from text data: " + json);
					}
					
					return castedData;
				}
			}
			catch (System.Exception ex)
			{
				Debug.Log("Failed to read stream - " + ex.Message);
				throw ex;
			}
		}
		
		/// <summary>
		/// Serializes the dictionary to JSON and overwrites any existing file at path. Failures are
		/// logged and rethrown.
		/// </summary>
		public static void SaveJSONData(string path, Dictionary<string, object> data)
		{
			try
			{
				string jsonText = Json.Serialize(data);
				File.WriteAllText(path, jsonText);
			}
			catch (System.Exception ex)
			{
				Debug.Log("Failed to write data to file: " + path + " - " + ex.Message);
				throw ex;
			}
		}
		
		public static bool IsMetaFile(FileInfo f)
		{
			return f.Name.Contains("DS_Store") || f.Extension.Equals(".meta");
		}
	}
}
