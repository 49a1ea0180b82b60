// NGUI stand-in: ByteReader reads the lines and "KEY = value" entries of a text asset's bytes.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ByteReader
{
	byte[] mBuffer;
	int mOffset = 0;

	public ByteReader(TextAsset asset) { mBuffer = asset != null ? asset.bytes : null; }

	public bool canRead { get { return mBuffer != null && mOffset < mBuffer.Length; } }

	/// <summary>
	/// Returns the next line without its line break (blank lines come back as ""), or null at the end.
	/// A UTF-8 byte order mark at the start is skipped.
	/// </summary>
	public string ReadLine()
	{
		if (!canRead) return null;
		if (mOffset == 0 && mBuffer.Length >= 3 && mBuffer[0] == 0xEF && mBuffer[1] == 0xBB && mBuffer[2] == 0xBF) mOffset = 3;
		int max = mBuffer.Length;
		int start = mOffset;
		int end = start;
		while (end < max && mBuffer[end] != '\n' && mBuffer[end] != '\r') ++end;
		string line = Encoding.UTF8.GetString(mBuffer, start, end - start);
		if (end < max && mBuffer[end] == '\r') ++end;
		if (end < max && mBuffer[end] == '\n') ++end;
		mOffset = end;
		return line;
	}

	/// <summary>
	/// Reads "KEY = value" lines into a dictionary. Lines without '=' and lines starting with "//" are skipped;
	/// "\n" in a value becomes a line break; a later duplicate key replaces the earlier one.
	/// </summary>
	public Dictionary<string, string> ReadDictionary()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		while (canRead) {
			string line = ReadLine();
			if (line == null) break;
			if (line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			string key = line.Substring(0, eq).Trim();
			if (key.Length == 0) continue;
			string val = line.Substring(eq + 1).Trim();
			dict[key] = val.Replace("\\n", "\n");
		}
		return dict;
	}
}
